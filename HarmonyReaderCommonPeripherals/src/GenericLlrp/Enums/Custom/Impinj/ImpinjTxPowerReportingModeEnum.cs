/*
 * Ushort switch for TX power reporting: 0 is off and 1 is on.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjTxPowerReportingModeEnum : ushort
{
    Disabled,
    Enabled
}
