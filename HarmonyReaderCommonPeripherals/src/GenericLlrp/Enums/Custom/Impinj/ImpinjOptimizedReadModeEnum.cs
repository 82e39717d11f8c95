/*
 * Ushort switch for optimized read: 0 is off and 1 is on.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjOptimizedReadModeEnum : ushort
{
    Disabled,
    Enabled
}
