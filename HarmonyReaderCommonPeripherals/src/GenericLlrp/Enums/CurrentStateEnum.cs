/*
 * LLRP spec states; ROSpecs are added Disabled and then enabled.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum CurrentStateEnum : byte
{
    Disabled,
    Inactive,
    Active
}
