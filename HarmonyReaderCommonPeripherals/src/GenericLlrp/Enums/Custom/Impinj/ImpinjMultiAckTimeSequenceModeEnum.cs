/*
 * Byte-sized switch for the multi-ack time sequence: 0 is disabled and 1 is enabled.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjMultiAckTimeSequenceModeEnum : byte
{
    Disabled,
    Enabled
}
