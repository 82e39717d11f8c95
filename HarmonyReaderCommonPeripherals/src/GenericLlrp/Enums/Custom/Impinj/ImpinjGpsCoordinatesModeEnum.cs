/*
 * Ushort switch for GPS coordinates: 0 is disabled and 1 is enabled.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjGpsCoordinatesModeEnum : ushort
{
    Disabled,
    Enabled
}
