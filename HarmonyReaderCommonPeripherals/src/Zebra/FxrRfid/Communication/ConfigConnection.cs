/*
 * JSON shape of a named connection entry: description, name and type strings, plus nested option
 * objects, each bound to a camelCase key.
 */
using Newtonsoft.Json;
namespace HarmonyReaderCommon.Peripherals.Zebra.FxrRfid.Communication;
public class ConfigConnection
{
    [JsonProperty("description")]
    public string Description { get; set; }
    [JsonProperty("name")]
    public string Name { get; set; }
    [JsonProperty("options")]
    public ConfigConnectionOptions Options { get; set; }
    [JsonProperty("type")]
    public string Type { get; set; }
    [JsonProperty("additionalOptions")]
    public ConfigConnectionAdditionalOptions AdditionalOptions { get; set; }
}
