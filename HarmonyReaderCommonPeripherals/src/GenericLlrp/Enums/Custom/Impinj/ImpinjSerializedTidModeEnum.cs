/*
 * Ushort switch for serialized TID: 0 is off and 1 is on.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjSerializedTidModeEnum : ushort
{
    Disabled,
    Enabled
}
