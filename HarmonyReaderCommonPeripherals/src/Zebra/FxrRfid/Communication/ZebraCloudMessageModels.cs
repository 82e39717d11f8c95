/*
 * Newtonsoft JSON models for messages sent to and from the reader: status messages, gateway
 * configuration, tag read events, operating modes, GPIO and antenna status, capabilities, network,
 * region and version data. Many models derive from ZebraCloudModel, so their ToString gives
 * compact JSON. Properties marked JsonRequired make deserialization throw when their key is
 * missing. The system message turns raw status strings into fixed four-entry GPIO and antenna
 * lists. A region standard can be converted to the differently keyed command model.
 */
using HarmonyCommon.Models.Readers;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace HarmonyReaderCommon.Peripherals.Zebra.FxrRfid.Communication;

public class ZebraCloudModel
{
    /// <summary>
    /// Serializes the runtime object, so a derived model writes its own properties. Formatting.None
    /// puts the whole result on one line. A JsonRequired property holding null makes this throw.
    /// </summary>
    public override string ToString()
    {
        return JsonConvert.SerializeObject(this, Formatting.None);
    }
}

public class ZebraCloudMessageModel : ZebraCloudModel
{
    [JsonProperty("code")]
    public int? Code { get; set; }
    [JsonProperty("message")]
    public string Message { get; set; }
}

public class ZebraCloudConfigModel : ZebraCloudModel
{
    /// <summary>
    /// DefaultNamingStrategy keeps the key exactly "READER-GATEWAY", hyphen and upper case
    /// included. Deserialization fails when the key is absent.
    /// </summary>
    [JsonProperty("READER-GATEWAY", NamingStrategyType = typeof(DefaultNamingStrategy))]
    [JsonRequired]
    public ConfigReaderGateway ReaderGateway { get; set; }
}

/// <summary>
/// Payload of a tag read. eventNum, format and idHex must be present; a missing antenna, peakRssi
/// or phase stays 0, and a missing TID or USER stays null.
/// </summary>
public class ZebraCloudData
{
    [JsonProperty("eventNum")]
    [JsonRequired]
    public int EventId { get; set; }
    [JsonProperty("format")]
    [JsonRequired]
    public string Format { get; set; }
    [JsonProperty("idHex")]
    [JsonRequired]
    public string Hex { get; set; }
    [JsonProperty("antenna")]
    public int Antenna { get; set; }
    [JsonProperty("peakRssi")]
    public decimal Rssi { get; set; }
    [JsonProperty("phase")]
    public double Phase { get; set; }
    /// <summary>
    /// The bracketed range is part of the key itself, so the incoming field must be named
    /// "TID[0-6]".
    /// </summary>
    [JsonProperty("TID[0-6]")]
    public string Tid { get; set; }
    [JsonProperty("USER")]
    public string User { get; set; }
}

/// <summary>
/// Envelope of a tag read event. Deserialization fails unless data, timestamp and type are all
/// present, and data must itself contain its own required keys.
/// </summary>
public class ZebraCloudEpcMessage : ZebraCloudModel
{
    [JsonProperty("data")]
    [JsonRequired]
    public ZebraCloudData Data { get; set; }
    [JsonProperty("timestamp")]
    [JsonRequired]
    public DateTime TimeStamp { get; set; }
    [JsonProperty("type")]
    [JsonRequired]
    public string Type { get; set; }
}

public class FirmwareUpdateOptions
{
    public string Username { get; set; }
    public string Password { get; set; }
}

/// <summary>
/// With no JsonProperty attributes, keys follow the property names as written, such as "Url" and
/// "AuthenticationType".
/// </summary>
public class ZebraCloudFirmwareUpdateModel : ZebraCloudModel
{
    public string Url { get; set; }
    public FirmwareUpdateOptions Options { get; set; }
    public string AuthenticationType { get; set; }
}

/// <summary>
/// Newtonsoft serializes public fields as well as properties. This and the next stop-condition
/// classes therefore write Type, Duration, Value or AntennaCycles under those names.
/// </summary>
public class ReportFilter
{
    public string Type;
    public int Duration;
}

public class AntennaStopCondition
{
    public string Type;
    public int Value;
}

public class RadioStopCondition
{
    public int AntennaCycles;
}

public class DelayBetweenAntennaCycles
{
    [JsonProperty("duration")]
    public int Duration;
    [JsonProperty("type")]
    public string Type;
}

public class OperatingModeSelect
{
    public string Target { get; set; }
    public string Action { get; set; }
    public string Mask { get; set; }
    [JsonProperty("membank")]
    public string MemoryBank { get; set; }
    public int Pointer { get; set; }
    public int Length { get; set; }
}

public class OperatingModeQuery
{
    [JsonProperty("sel")]
    public string Sel { get; set; }
    [JsonProperty("session")]
    public string Session { get; set; }
    [JsonProperty("target")]
    public string Target { get; set; }
    public int TagPopulation { get; set; }
}

public class ZebraCloudOperatingModeModel : ZebraCloudModel
{
    [JsonProperty("type")]
    public string Type { get; set; }

    /// <summary>
    /// A public field, so it is written under the key "Environment" alongside the attributed
    /// properties.
    /// </summary>
    public string Environment;

    [JsonProperty("transmitPower")]
    public List<decimal> TransmitPower { get; set; }
    [JsonProperty("antennas")]
    public List<int> Antennas { get; set; }
    [JsonProperty("tagMetaData")]
    public List<string> TagMetaData { get; set; }
    [JsonProperty("query")]
    public List<OperatingModeQuery> Query { get; set; }
    [JsonProperty("selects")]
    public List<OperatingModeSelect> Select { get; set; }
    /// <summary>
    /// A key distinct from selects: here each inner list is a separate group of select entries,
    /// while selects holds one flat list.
    /// </summary>
    [JsonProperty("_selects")]
    public List<List<OperatingModeSelect>> Selects { get; set; }
    public List<AntennaStopCondition> AntennaStopCondition { get; set; }
    public RadioStopCondition RadioStopConditions { get; set; }
    public DelayBetweenAntennaCycles DelayBetweenAntennaCycles { get; set; }
    public ReportFilter ReportFilter { get; set; }
    /// <summary>
    /// Unsigned, so a negative number in incoming JSON cannot be converted and deserialization
    /// fails.
    /// </summary>
    public uint DelayAfterSelects { get; set; }
}

public class ZebraCloudGpoStateModel : ZebraCloudModel
{
    [JsonProperty("port")]
    public int PortNumber { get; set; }
    [JsonProperty("state")]
    public bool State { get; set; }
}

/// <summary>
/// Pin states keyed "1" to "4" are kept as raw strings; GetGpiStates turns them into booleans.
/// </summary>
public class ZebraCloudGpiStateModel : ZebraCloudModel
{
    [JsonProperty("1")]
    public string PinOneState { get; set; }
    [JsonProperty("2")]
    public string PinTwoState { get; set; }
    [JsonProperty("3")]
    public string PinThreeState { get; set; }
    [JsonProperty("4")]
    public string PinFourState { get; set; }
}

public class System
{
    [JsonProperty("GPI")]
    public ZebraCloudGpiStateModel GpiStates;
    /// <summary>
    /// The GPO section is read into the same four-pin string model as GPI.
    /// </summary>
    [JsonProperty("GPO")]
    public ZebraCloudGpiStateModel GpoStates;
}

public class Antennas
{
    [JsonProperty("1")]
    public string AntennaOneStatus;
    [JsonProperty("2")]
    public string AntennaTwoStatus;
    [JsonProperty("3")]
    public string AntennaThreeStatus;
    [JsonProperty("4")]
    public string AntennaFourStatus;
}

public class RadioControl
{
    public Antennas Antennas;
}

public class ZebraCloudSystemMessage
{
    [JsonProperty("radio_control")]
    public RadioControl RadioControl;
    [JsonProperty("system")]
    public System System;

    /// <summary>
    /// Returns four entries for pins 1 to 4. A pin is high only when its string equals "HIGH"
    /// exactly, so "high", a missing key or null all give false. A null GPI section makes every pin
    /// false. System itself must be non-null because it is accessed without a null check.
    /// </summary>
    public List<GpioState> GetGpiStates()
    {
        return new List<GpioState>
        {
            new GpioState(1, this.System.GpiStates?.PinOneState == "HIGH"),
            new GpioState(2, this.System.GpiStates?.PinTwoState == "HIGH"),
            new GpioState(3, this.System.GpiStates?.PinThreeState == "HIGH"),
            new GpioState(4, this.System.GpiStates?.PinFourState == "HIGH"),
        };
    }

    /// <summary>
    /// Builds a fresh four-entry list, Ids 1 to 4, on every read. An antenna counts as connected
    /// only for the exact string "connected"; a null radio_control or antennas section gives all
    /// false. For example, {"1":"connected","2":"disconnected"} yields true for Id 1 and false for
    /// Ids 2 to 4.
    /// </summary>
    public List<AntennaConnectionStatus> AntennaStatuses => new List<AntennaConnectionStatus>
    {
        new AntennaConnectionStatus { Connected = this.RadioControl?.Antennas?.AntennaOneStatus == "connected", Id = 1 },
        new AntennaConnectionStatus { Connected = this.RadioControl?.Antennas?.AntennaTwoStatus == "connected", Id = 2 },
        new AntennaConnectionStatus { Connected = this.RadioControl?.Antennas?.AntennaThreeStatus == "connected", Id = 3 },
        new AntennaConnectionStatus { Connected = this.RadioControl?.Antennas?.AntennaFourStatus == "connected", Id = 4 },
    };
}

/// <summary>
/// Deserialization fails unless the antenna list and both GPIO counts are present.
/// </summary>
public class Capabilities
{
    [JsonProperty("antennas")]
    [JsonRequired]
    public List<Antenna> Antennas { get; set; }
    [JsonProperty("numGPIs")]
    [JsonRequired]
    public int GpiCount { get; set; }
    [JsonProperty("numGPOs")]
    [JsonRequired]
    public int GpoCount { get; set; }
}

public class Antenna
{
    [JsonProperty("port")]
    [JsonRequired]
    public int PortNumber { get; set; }
}

public class ZebraCloudReaderCapabilitiesModel : ZebraCloudModel
{
    [JsonProperty("capabilities")]
    [JsonRequired]
    public Capabilities Capabilities { get; set; }
}

public class Ethernet0
{
    [JsonProperty("macAddress")]
    [JsonRequired]
    public string MacAddress { get; set; }
}

public class NetworkInterface
{
    [JsonProperty("eth0")]
    [JsonRequired]
    public Ethernet0 Ethernet0 { get; set; }
}

public class ZebraCloudNetworkModel : ZebraCloudModel
{
    [JsonProperty("networkInterface")]
    public NetworkInterface NetworkInterface { get; set; }

    /// <summary>
    /// A top-level value with no attribute, separate from NetworkInterface.Ethernet0.MacAddress;
    /// nothing here copies one into the other.
    /// </summary>
    public string MacAddress { get; set; }
}

public class ZebraCloudRegionStandardModel : ZebraCloudModel
{
    [JsonProperty("StandardName")]
    public string StandardName { get; set; }
    [JsonProperty("region")]
    public string RegionName { get; set; }
    [JsonProperty("isLBTConfigurable")]
    public string IsLbtConfigurable { get; set; }
    [JsonProperty("channeldata")]
    public List<int> SupportedFrequenciesKhz { get; set; }
    [JsonProperty("isHoppingConfigurable")]
    public bool IsHoppingConfigurable { get; set; }

    /// <summary>
    /// Copies region, standard and channel list into the command model. That model writes the
    /// region under "country" and the standard under "standardname". Both models share the same
    /// channel list instance, so changing one changes the other. The LBT and hopping flags are not
    /// carried over.
    /// </summary>
    public ZebraCloudRegionStandardCommandModel AsCommandModel()
    {
        return new ZebraCloudRegionStandardCommandModel
        {
            RegionName = this.RegionName,
            StandardName = this.StandardName,
            SupportedFrequenciesKhz = this.SupportedFrequenciesKhz,
        };
    }
}

public class ZebraCloudRegionStandardCommandModel : ZebraCloudModel
{
    [JsonProperty("standardname")]
    public string StandardName { get; set; }
    [JsonProperty("country")]
    public string RegionName { get; set; }
    [JsonProperty("channeldata")]
    public List<int> SupportedFrequenciesKhz { get; set; }
}

public class ZebraCloudRegionModel : ZebraCloudModel
{
    [JsonProperty("region")]
    public string RegionName { get; set; }
    [JsonProperty("regulatoryStandard")]
    public string StandardName { get; set; }
    [JsonProperty("lbtEnabled")]
    public string LbtEnabled { get; set; }
    /// <summary>
    /// This key is channelData, while the standard models use channeldata. Reading falls back to
    /// case-insensitive matching, but writing uses the exact casing given here.
    /// </summary>
    [JsonProperty("channelData")]
    public List<int> SupportedFrequenciesKhz { get; set; }
    [JsonProperty("maxTxPowerSupported")]
    public int MaxOutputPower { get; set; }
    [JsonProperty("minTxPowerSupported")]
    public int MinOutputPower { get; set; }
}

public class ZebraCloudRegionListModel : ZebraCloudModel
{
    /// <summary>
    /// No attribute, so the key is "SupportedRegions" exactly as the property name.
    /// </summary>
    public List<string> SupportedRegions { get; set; }
}

public class ZebraCloudSupportedStandardListModel : ZebraCloudModel
{
    /// <summary>
    /// Deserialization fails when the SupportedStandards key is absent, and each entry is read as a
    /// ZebraCloudRegionStandardModel.
    /// </summary>
    [JsonProperty("SupportedStandards")]
    [JsonRequired]
    public List<ZebraCloudRegionStandardModel> SupportedStandards { get; set; }
}

public class ZebraCloudVersionModel : ZebraCloudModel
{
    [JsonProperty("model")]
    [JsonRequired]
    public string Model { get; set; }
    [JsonProperty("serialNumber")]
    [JsonRequired]
    public string Serial { get; set; }
    /// <summary>
    /// The readerApplication key fills FirmwareVersion. Deserialization fails unless it, model and
    /// serialNumber are all present.
    /// </summary>
    [JsonProperty("readerApplication")]
    [JsonRequired]
    public string FirmwareVersion { get; set; }
}
