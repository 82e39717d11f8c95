/*
 * Payload of stopped_scan, which makes the service send an abort and report reading off.
 */
using Newtonsoft.Json;

namespace HarmonyReaderCommon.Peripherals.Obrovan.Communication;

public class IdPos2StoppedScan
{
    [JsonProperty("scan_id")]
    public int ScanId { get; set; }
    public DateTime Timestamp { get; set; }
}
