/*
 * Ushort switch for RF Doppler frequency: 0 is off and 1 is on.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjRfDopplerFrequencyModeEnum : ushort
{
    Disabled,
    Enabled
}
