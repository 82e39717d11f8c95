/*
 * Ushort switch for link monitoring: 0 is off and 1 is on.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjLinkMonitorModeEnum : ushort
{
    Disabled,
    Enabled
}
