/*
 * Ushort switch for XPC words: 0 is disabled and 1 is enabled.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjXpcWordsModeEnum : ushort
{
    Disabled,
    Enabled
}
