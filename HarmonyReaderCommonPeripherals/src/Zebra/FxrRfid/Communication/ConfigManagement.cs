/*
 * Maps a management section's commandResponse object to a typed property.
 */
using Newtonsoft.Json;
namespace HarmonyReaderCommon.Peripherals.Zebra.FxrRfid.Communication;
public class ConfigManagement
{
    [JsonProperty("commandResponse")]
    public ConfigCommandResponse ConfigCommandResponse { get; set; }
}
