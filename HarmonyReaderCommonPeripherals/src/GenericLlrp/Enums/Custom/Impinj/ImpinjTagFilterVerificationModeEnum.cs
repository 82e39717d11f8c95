/*
 * Ushort tag filter verification mode: 0 is disabled, 1 active and 2 passive.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjTagFilterVerificationModeEnum : ushort
{
    Disabled,
    Active,
    Passive
}
