/*
 * Envelope for one incoming JSON line: each section binds to its snake_case key or, where no
 * attribute is given, to its property name. The receiver acts only on the first non-null section,
 * checked in a fixed order.
 */
namespace HarmonyReaderCommon.Peripherals.Obrovan.Communication;
using Newtonsoft.Json;
public class IdPos2Message
{
    public IdPos2Identification? Identification { get; set; }
    [JsonProperty("scan_started")]
    public IdPos2ScanStarted? ScanStarted { get; set; }
    [JsonProperty("finalized_transaction")]
    public IdPos2FinalizedTransaction? FinalizedTransaction { get; set; }
    [JsonProperty("stopped_scan")]
    public IdPos2StoppedScan? StoppedScan { get; set; }
    [JsonProperty("scanned_tag")]
    public IdPos2ScannedTag? ScannedTag { get; set; }
    
    public IdPos2Error? Error { get; set; }
}
