/*
 * Ushort switch for low duty cycle: 0 is disabled and 1 is enabled.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjLowDutyCycleModeEnum : ushort
{
    Disabled,
    Enabled
}
