/*
 * Ushort switch for peak RSSI: 0 is disabled and 1 is enabled.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjPeakRssiModeEnum : ushort
{
    Disabled,
    Enabled
}
