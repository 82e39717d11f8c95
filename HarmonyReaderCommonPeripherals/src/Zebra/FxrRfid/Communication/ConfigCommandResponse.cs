/*
 * JSON shape of a command response carrying the enableLocalRest flag.
 */
using Newtonsoft.Json;

namespace HarmonyReaderCommon.Peripherals.Zebra.FxrRfid.Communication;

public class ConfigCommandResponse
{
    [JsonProperty("enableLocalRest")]
    public bool EnableLocalRest { get; set; }
}
