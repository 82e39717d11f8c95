/*
 * Ushort report buffer mode: 0 is normal and 1 is low latency.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjReportBufferModeEnum : ushort
{
    Normal,
    LowLatency
}
