/*
 * Ushort switch for tag population estimation: 0 is disabled and 1 is enabled.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjTagPopulationEstimationModeEnum : ushort
{
    Disabled,
    Enabled
}
