/*
 * Payload of finalized_transaction; its Timestamp is reported when reading turns off.
 */
using Newtonsoft.Json;

namespace HarmonyReaderCommon.Peripherals.Obrovan.Communication;

public class IdPos2FinalizedTransaction
{
    [JsonProperty("scan_id")]
    public int ScanId { get; set; }
    public DateTime Timestamp { get; set; }
        
}
