/*
 * One tag read from the device; the hex EPC becomes a single observation on antenna 1.
 */
using Newtonsoft.Json;

namespace HarmonyReaderCommon.Peripherals.Obrovan.Communication;

public class IdPos2ScannedTag
{
    [JsonProperty("scan_id")]
    public int ScanId { get; set; }
    [JsonProperty("epc_hex")]
    public string EpcHex { get; set; } = null!;
    public DateTime Timestamp { get; set; }
}
