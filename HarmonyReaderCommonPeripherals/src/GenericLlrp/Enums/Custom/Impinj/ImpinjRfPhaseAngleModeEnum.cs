/*
 * Ushort switch for RF phase angle: 0 is disabled and 1 is enabled.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjRfPhaseAngleModeEnum : ushort
{
    Disabled,
    Enabled
}
