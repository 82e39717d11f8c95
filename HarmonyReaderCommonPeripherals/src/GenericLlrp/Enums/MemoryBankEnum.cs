namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum MemoryBankEnum : byte
{
    /// <summary>
    /// Two bits on the wire.
    /// </summary>
    Reserved,
    Epc,
    Tid,
    User
}
