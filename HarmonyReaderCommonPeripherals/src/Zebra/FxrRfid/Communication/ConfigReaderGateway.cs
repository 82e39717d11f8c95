/*
 * JSON shapes for a reader gateway configuration. The gateway holds lists of batching and
 * retention settings plus an endpoint config. That config splits into data and management
 * sections, and the management section carries the command response.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace HarmonyReaderCommon.Peripherals.Zebra.FxrRfid.Communication;

public class EndpointConfig
{
    [JsonProperty("data")]
    public ConfigData Data { get; set; }
    [JsonProperty("management")]
    public ConfigManagement ConfigManagement { get; set; }
}

public class ConfigBatching
{
    [JsonProperty("maxPayloadSizePerReport")]
    public int MaxPayloadSizePerReport { get; set; }
    /// <summary>
    /// The JSON key is reportingInterval, although the property is named ReportInterval.
    /// </summary>
    [JsonProperty("reportingInterval")]
    public int ReportInterval { get; set; }
}

public class ConfigReaderGateway
{
    [JsonProperty("batching")]
    public List<ConfigBatching> Batching { get; set; }
    [JsonProperty("endpointConfig")]
    public EndpointConfig EndpointConfig { get; set; }
    [JsonProperty("retention")]
    public List<ConfigRetention> Retention { get; set; }
}
