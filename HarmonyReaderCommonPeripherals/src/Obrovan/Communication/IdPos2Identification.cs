/*
 * Device identity sent in reply to the identify request; the receiver only logs the three names,
 * and Timestamp binds by its name.
 */
using Newtonsoft.Json;

namespace HarmonyReaderCommon.Peripherals.Obrovan.Communication;

public class IdPos2Identification
{
    [JsonProperty("device_name")]
    public string DeviceName { get; set; } = null!;
    [JsonProperty("mac_address")]
    public string MacAddress { get; set; } = null!;
    [JsonProperty("system_id")]
    public string SystemId { get; set; } = null!;
    public DateTime Timestamp { get; set; }
}
