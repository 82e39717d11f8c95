namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum IEnum : uint
{
    /// <summary>
    /// One bit on the wire, like SEnum.
    /// </summary>
    StateA,
    StateB
}
