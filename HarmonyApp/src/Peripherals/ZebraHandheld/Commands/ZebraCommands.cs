/*
 * Defines one class per handheld reader command, and each class pins Command to a constant enum
 * member. Classes with options override Serialize to add space-separated dot options after the
 * base's lowercased name, which gives one command string. Callers set properties and then call
 * Serialize, and every override calls base.Serialize first so the name comes first. Several Get
 * classes also take a list of string-keyed dictionaries, one per response record, and copy fields
 * out of it by key. Assigning Command on a subclass does not change the output, because the
 * overriding getter returns its constant.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using HarmonyApp.Peripherals.ZebraHandheld.Models;
using HarmonyCommon.Models.Settings;
using Serilog;

namespace HarmonyApp.Peripherals.ZebraHandheld.Commands;

/// <summary>
///     ABORT: Stop the current operation
/// </summary>
public class ZebraCommandAbort : ZebraCommand
{
    /// <summary>
    /// With no Serialize override this emits only the base name, abort; the same holds for every
    /// class here without an override, such as connect or poweroff.
    /// </summary>
    public override ZebraCommandEnum Command => ZebraCommandEnum.Abort;
}

/// <summary>
///     BEGINACCESSSEQUENCE: Start a sequence of embedded air protocol commands
/// </summary>
public class ZebraCommandBeginAccessSequence : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.BeginAccessSequence;
}

/// <summary>
///     CHANGECONFIG: Change configuration and/or switch task
/// </summary>
public class ZebraCommandChangeConfig : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.ChangeConfig;

    /// <summary>
    /// Mode is always written, lowercased from its enum member name, so an unset Mode still
    /// serializes as the text of default(ChangeConfigMode).
    /// </summary>
    public ChangeConfigMode Mode { get; set; }

    public override string Serialize()
    {
        StringBuilder sb = new();

        sb.Append(base.Serialize());

        sb.Append(" .mode ");

        sb.Append(Mode.ToString().ToLower());

        return sb.ToString();
    }
}

/// <summary>
///     CONNECT: Connect to Reader
/// </summary>
public class ZebraCommandConnect : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.Connect;
}

/// <summary>
///     ENDACCESSSEQUENCE: End a previously started access sequence
/// </summary>
public class ZebraCommandEndAccessSequence : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.EndAccessSequence;
}

/// <summary>
///     EXECACCESSSEQUENCE: Execute the access sequence on one or more tags.
/// </summary>
public class ZebraCommandExecAccessSequence : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.ExecAccessSequence;
}

/// <summary>
///     GETALLSUPPORTEDREGIONS: Returns all supported regions as dictionary where key is index and value is name.
/// </summary>
public class ZebraCommandGetAllSupportedRegions : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.GetAllSupportedRegions;

    /// <summary>
    /// Keyed by each record's RegionCode and valued by its Name; it stays null when the
    /// parameterless constructor is used.
    /// </summary>
    public Dictionary<string, string> SupportedRegions { get; set; }


    public ZebraCommandGetAllSupportedRegions()
    {
    }

    public ZebraCommandGetAllSupportedRegions(List<Dictionary<string, string>> dictionaryList)
    {
        // Records without a RegionCode key are skipped. A kept record lacking Name throws
        // KeyNotFoundException, and two records sharing a RegionCode make ToDictionary throw
        // ArgumentException; in either case nothing is assigned.
        SupportedRegions =
            dictionaryList.Where(t => t.ContainsKey("RegionCode")).ToDictionary(k => k["RegionCode"], v => v["Name"]);
    }
}

/// <summary>
///     GETATTALL: Returns available RAIN attributes information.
/// </summary>
public class ZebraCommandGetAttAll : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.GetAttAll;
}

/// <summary>
///     GETATTRINFOALL: Returns RAIN attributes.
/// </summary>
public class ZebraCommandGetAttrInfoAll : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.GetAttrInfoAll;
}

/// <summary>
///     GETCAPABILITIES: Returns the capabilities of the connected reader
/// </summary>
public class ZebraCommandGetCapabilities : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.GetCapabilities;

    /// <summary>
    /// String capabilities are copied verbatim from the response and stay null when that name is
    /// absent.
    /// </summary>
    public string? SerialNumber { get; set; }

    public string? ModelName { get; set; }

    public string? ManufacturerName { get; set; }

    public string? ManufacturingDate { get; set; }

    public string? ScannerName { get; set; }

    public string? AsciiVersion { get; set; }

    /// <summary>
    /// Numeric capabilities are null when the entry is missing or is not an integer.
    /// </summary>
    public int? SelectFilters { get; set; }

    public int? MinPower { get; set; }

    public int? MaxPower { get; set; }

    public int? PowerSteps { get; set; }

    public string? AirProtocolVersion { get; set; }

    public int? MaxAccessSequence { get; set; }


    public ZebraCommandGetCapabilities()
    {
    }

    private string? GetStringByName(IReadOnlyCollection<Dictionary<string, string>> dictionaryList, string name)
    {
        // Returns the Value of the first record whose Name equals the given text, compared
        // ordinally and case-sensitively. No match gives null. A record reached without a Name
        // key, or a match without a Value key, throws KeyNotFoundException.
        return dictionaryList.FirstOrDefault(d => d["Name"].Equals(name))?["Value"];
    }

    private int? TryParseInt(string input)
    {
        // Parses with the current culture's integer rules; e.g. "300" gives 300, while "", "abc"
        // or a number beyond Int32 gives null.
        if (int.TryParse(input, out int parsedInput))
        {
            return parsedInput;
        }

        return null;
    }

    /// <summary>
    /// Each property is looked up on its own, so an absent name only nulls that property; missing
    /// numeric entries become empty strings and so parse to null.
    /// </summary>
    public ZebraCommandGetCapabilities(IReadOnlyCollection<Dictionary<string, string>> dictionaryList)
    {
        SerialNumber = GetStringByName(dictionaryList, "SERIAL_NUMBER");
        ModelName = GetStringByName(dictionaryList, "MODEL_NAME");
        ManufacturerName = GetStringByName(dictionaryList, "MANUFACTURER_NAME");
        ManufacturingDate = GetStringByName(dictionaryList, "MANUFACTURING_DATE");
        AsciiVersion = GetStringByName(dictionaryList, "ASCII_VERSION");
        AirProtocolVersion = GetStringByName(dictionaryList, "AIR_PROTOCOL_VERSION");
        ScannerName = GetStringByName(dictionaryList, "SCANNER_NAME");
        SelectFilters = TryParseInt(GetStringByName(dictionaryList, "SELECT_FILTERS") ?? string.Empty);
        MinPower = TryParseInt(GetStringByName(dictionaryList, "MIN_POWER") ?? string.Empty);
        MaxPower = TryParseInt(GetStringByName(dictionaryList, "MAX_POWER") ?? string.Empty);
        PowerSteps = TryParseInt(GetStringByName(dictionaryList, "POWER_STEPS") ?? string.Empty);
        MaxAccessSequence = TryParseInt(GetStringByName(dictionaryList, "MAX_ACCESS_SEQUENCE") ?? string.Empty);
    }
}

/// <summary>
///     GETDEVICEINFO: Get platform information of connected host device.
/// </summary>
public class ZebraCommandGetDeviceInfo : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.GetDeviceInfo;

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        // Output is always getdeviceinfo .bt, whatever the object's state.
        sb.Append(" .bt");

        return sb.ToString();
    }
}

/// <summary>
///     GETREGION: Get the region if supported.
/// </summary>
public class ZebraCommandGetRegion : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.GetRegion;

    /// <summary>
    /// Filled from a response by the list constructor, and also written as the .region argument
    /// when serializing.
    /// </summary>
    public string? RegionCode { get; set; }

    public bool HoppingConfigurable { get; set; }

    public List<int>? SupportedChannels { get; set; }


    public ZebraCommandGetRegion()
    {
    }

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        // RegionCode is written even when null, which leaves .region with nothing after it.
        sb.Append($" .region {RegionCode}");

        return sb.ToString();
    }

    public ZebraCommandGetRegion(List<Dictionary<string, string>> dictionaryList)
    {
        // Only the first record is used. An empty list leaves RegionCode and SupportedChannels
        // null and HoppingConfigurable false.
        var d = dictionaryList.FirstOrDefault();

        RegionCode = d?["RegionCode"];

        // bool.Parse accepts True or False in any case and throws FormatException on other text; a
        // present record lacking any of the three keys throws KeyNotFoundException.
        HoppingConfigurable = bool.Parse(d?["HoppingConfigurable"] ?? "false");

        // Channels are read as integers separated by single spaces: " 1 2 3 " trims to "1 2 3" and
        // becomes [1, 2, 3], while a doubled space leaves an empty entry that int.Parse rejects.
        var supportedChannels = d?["SupportedChannels"].Trim().Split(' ');

        SupportedChannels = supportedChannels?.Select(int.Parse).ToList();
    }
}

/// <summary>
///     GETSUPPORTEDLINKPROFILES: Returns supported RF modes of the Zebra handheld reader
/// </summary>
public class ZebraCommandGetSupportedLinkProfiles : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.GetSupportedLinkProfiles;

    /// <summary>
    /// Left null by the parameterless constructor; the list constructor creates it before parsing.
    /// </summary>
    public List<ZebraHandheldLinkProfile> LinkProfiles { get; private set; }
    private static readonly ILogger Log = Serilog.Log.ForContext<ZebraCommandGetSupportedLinkProfiles>();

    public ZebraCommandGetSupportedLinkProfiles()
    {
    }

    public ZebraCommandGetSupportedLinkProfiles(List<Dictionary<string, string>> dictionaryList)
    {
        LinkProfiles = [];

        // A missing key ends the loop, and the exception is logged and swallowed, so profiles
        // added before the bad record remain. E.g. with three records where the second lacks PIE,
        // LinkProfiles holds only the first. All keys are read before Add, so a partial profile is
        // never stored.
        try
        {
            foreach (Dictionary<string, string> dictionary in dictionaryList)
            {
                // Every value is stored as the raw response string; the conformance key contains
                // an ampersand and must match exactly.
                LinkProfiles.Add(new ZebraHandheldLinkProfile
                {
                    RfModeIndex = dictionary["RFModeIndex"],
                    DivideRatio = dictionary["DivideRatio"],
                    Bdr = dictionary["BDR"],
                    M = dictionary["M"],
                    Flm = dictionary["FLM"],
                    Pie = dictionary["PIE"],
                    MinTari = dictionary["MinTari"],
                    MaxTari = dictionary["MaxTari"],
                    StepTari = dictionary["StepTari"],
                    SpectralMaskIndicator = dictionary["SpectralMaskIndicator"],
                    EpcHagtAndCConformance = dictionary["EPCHAGT&CConformance"]
                });
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception in ZebraCommandGetSupportedLinkProfiles");
        }
    }
}

/// <summary>
///     GETVERSION: Retrieve product versions.
/// </summary>
public class ZebraCommandGetVersion : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.GetVersion;

    public string? GenXDevice { get; set; }

    public string? Bluetooth { get; set; }

    public string? Nge { get; set; }

    public string? Pl33 { get; set; }

    public string? Hardware { get; set; }


    public ZebraCommandGetVersion()
    {
    }

    public ZebraCommandGetVersion(List<Dictionary<string, string>> dictionaryList)
    {
        // Each field takes the Version of the first record whose Device matches exactly, and a
        // device that is not found leaves null. A record reached without a Device key, or a match
        // without Version, throws KeyNotFoundException, which this constructor does not catch.
        GenXDevice = dictionaryList.FirstOrDefault(d => d["Device"].Equals("GENX_DEVICE"))?["Version"];
        Bluetooth = dictionaryList.FirstOrDefault(d => d["Device"].Equals("BLUETOOTH"))?["Version"];
        Nge = dictionaryList.FirstOrDefault(d => d["Device"].Equals("NGE"))?["Version"];
        Pl33 = dictionaryList.FirstOrDefault(d => d["Device"].Equals("PL33"))?["Version"];
        Hardware = dictionaryList.FirstOrDefault(d => d["Device"].Equals("HARDWARE"))?["Version"];
    }
}

/// <summary>
///     INVENTORY: Perform a synchronous Inventory operation.
/// </summary>
public class ZebraCommandInventory : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.Inventory;

    public BatchMode? BatchMode { get; set; }

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        if (BatchMode.HasValue)
        {
            // The nullable's ToString gives the enum member name, which is lowercased after
            // .batchmode; with no BatchMode the output is just inventory.
            sb.Append($" .batchmode {BatchMode.ToString()?.ToLower()}");
        }

        return sb.ToString();
    }
}

/// <summary>
/// Builds a kill command whose options come in a fixed order: the .w password, then the optional
/// .power and .ci.
/// </summary>
public class ZebraCommandKill : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.Kill;

    public string? Password { get; set; }

    public uint? AccessCriteriaIndex { get; set; }

    public decimal? TransmitPower { get; set; }

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        // Written even when Password is null or empty, unlike ZebraCommandRead, which omits it.
        sb.Append($" .w {Password}");

        if (TransmitPower != null)
        {
            // Power is sent in tenths: 27.5 becomes 275, and 27.45 becomes 274 because Math.Round
            // on a decimal rounds halves to even. InvariantCulture keeps the digits free of locale
            // formatting.
            sb.Append($" .power {Math.Round(TransmitPower.Value * 10).ToString(CultureInfo.InvariantCulture)}");
        }

        if (AccessCriteriaIndex.HasValue)
        {
            // E.g. password 1234ABCD, power 27.5 and index 1 give kill .w 1234ABCD .power 275 .ci
            // 1.
            sb.Append($" .ci {AccessCriteriaIndex}");
        }

        return sb.ToString();
    }
}

/// <summary>
///     NOSELECT: Remove select criteria from any previous select performed by another command
/// </summary>
public class ZebraCommandNoselect : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.Noselect;
}

/// <summary>
///     POWEROFF: Power off the reader.
/// </summary>
public class ZebraCommandPoweroff : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.Poweroff;
}

/// <summary>
///     PROTOCOLCONFIG: Configure the framing options.
/// </summary>
public class ZebraCommandProtocolConfig : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.ProtocolConfig;

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        sb.Append(" .echooff");

        sb.Append(" .exccrc");

        sb.Append(" .eh");

        sb.Append(" .is");

        sb.Append(" .it");

        sb.Append(" .ig");

        sb.Append(" .ib");

        sb.Append(" .im");

        sb.Append(" .ip");

        sb.Append(" .ir");

        return sb.ToString();
    }
}

/// <summary>
///     READ: Read Memory Data
/// </summary>
public class ZebraCommandRead : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.Read;

    public string? Password { get; set; }

    public MemoryBank? MemoryBank { get; set; }

    public int? Offset { get; set; }

    public int? Length { get; set; }

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        // Each option is added only when set, always in the order .w, .b, .f, .h.
        if (!string.IsNullOrEmpty(Password))
        {
            sb.Append($" .w {Password}");
        }

        if (MemoryBank.HasValue)
        {
            sb.Append(" .b ");

            // Only these four banks map to text, and any other MemoryBank value leaves .b with
            // nothing after it. E.g. Epc with offset 2 and length 6 gives read .b epc .f 2 .h 6.
            switch (MemoryBank)
            {
                case HarmonyCommon.Models.Settings.MemoryBank.Epc:
                    sb.Append("epc");
                    break;
                case HarmonyCommon.Models.Settings.MemoryBank.Reserved:
                    sb.Append("resv");
                    break;
                case HarmonyCommon.Models.Settings.MemoryBank.Tid:
                    sb.Append("tid");
                    break;
                case HarmonyCommon.Models.Settings.MemoryBank.User:
                    sb.Append("user");
                    break;
                default:
                    break;
            }
        }

        if (Offset != null)
        {
            sb.Append($" .f {Offset}");
        }

        if (Length != null)
        {
            sb.Append($" .h {Length}");
        }

        return sb.ToString();
    }
}

/// <summary>
///     SETACCESSCRITERIA: Set the fields of the access filter
/// </summary>
public class ZebraCommandSetAccessCriteria : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.SetAccessCriteria;

    public MemoryBank? FilterBank { get; set; }

    public string? FilterMask { get; set; }

    /// <summary>
    /// Non-nullable, so an unset position is still sent as 0; the same applies to FilterDataLength.
    /// </summary>
    public uint FilterMaskPosition { get; set; }

    public string? FilterData { get; set; }

    public int FilterDataLength { get; set; }

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        // The .c flag and the .a1, .l1, .d1, .m1 and .o1 options are always written, so a null
        // FilterData or FilterMask leaves an empty value.
        sb.Append(" .c");

        if (FilterBank.HasValue)
        {
            sb.Append(" .q1 ");

            // Only Epc and Tid are mapped here; any other bank, Reserved and User included, leaves
            // .q1 with no value.
            switch (FilterBank)
            {
                case HarmonyCommon.Models.Settings.MemoryBank.Epc:
                    sb.Append("epc");
                    break;
                case HarmonyCommon.Models.Settings.MemoryBank.Tid:
                    sb.Append("tid");
                    break;
            }
        }

        // E.g. Epc, position 32, length 16, data ABCD and mask FFFF give setaccesscriteria .c .q1
        // epc .a1 32 .l1 16 .d1 ABCD .m1 FFFF .o1.
        sb.Append($" .a1 {FilterMaskPosition}");

        sb.Append($" .l1 {FilterDataLength}");

        sb.Append($" .d1 {FilterData}");

        sb.Append($" .m1 {FilterMask}");

        sb.Append(" .o1");

        return sb.ToString();
    }
}

/// <summary>
///     SETANTENNACONFIGURATION: Set the RF power level
/// </summary>
public class ZebraCommandSetAntennaConfiguration : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.SetAntennaConfiguration;

    public int? Power { get; set; }

    public int? LinkProfileIndex { get; set; }

    public long? Tari { get; set; }

    public bool? DoSelect { get; set; }

    public bool? NoSelect { get; set; }

    public bool? Defaults { get; set; }

    public bool? NoExec { get; set; }

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        // NoExec takes precedence over Defaults, and Defaults over Power; each returns early with
        // a single flag. E.g. NoExec together with Power 270 gives setantennaconfiguration .n.
        if (NoExec == true)
        {
            sb.Append(" .n");

            return sb.ToString();
        }

        if (Defaults == true)
        {
            sb.Append(" .d");

            return sb.ToString();
        }

        // Power is written as a plain integer, e.g. 270 gives .p 270; with nothing set the output
        // is just the command name.
        if (Power != null)
        {
            sb.Append($" .p {Power.Value}");
        }

        return sb.ToString();
    }
}

/// <summary>
///     SETATTR: Set the value of a particular RAIN attribute.
/// </summary>
public class ZebraCommandSetAttr : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.SetAttr;

    public int? AttributeNumber { get; set; }

    public string? AttributeType { get; set; }

    public string? AttributeValue { get; set; }

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        // All three options are always written, so an unset value serializes as empty text after
        // its option.
        sb.Append($" .attnum {AttributeNumber} .atttype {AttributeType} .attvalue {AttributeValue}");

        return sb.ToString();
    }
}

/// <summary>
///     SETQUERYPARAMS: Set Inventory config
/// </summary>
public class ZebraCommandSetQueryParams : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.SetQueryParams;

    /// <summary>
    /// Sl, Session, Target and Population are each emitted only when non-null, in that order.
    /// </summary>
    public Sl? Sl { get; set; }

    public Session? Session { get; set; }

    public Target? Target { get; set; }

    public int? Population { get; set; }

    public bool? NoExec { get; set; }

    private static readonly ILogger Log = Serilog.Log.ForContext<ZebraCommandSetQueryParams>();

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        if (Sl != null)
        {
            sb.Append(" .queryselect");

            // Sl maps All to 0, Deasserted to 2 and Asserted to 3, so 1 is never produced. Any
            // other value throws ArgumentOutOfRangeException and ends the whole serialization.
            switch (Sl)
            {
                case HarmonyCommon.Models.Settings.Sl.All:
                    sb.Append(" 0");
                    break;
                case HarmonyCommon.Models.Settings.Sl.Deasserted:
                    sb.Append(" 2");
                    break;
                case HarmonyCommon.Models.Settings.Sl.Asserted:
                    sb.Append(" 3");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        if (Session != null)
        {
            sb.Append(" .querysession");

            // Session0 to Session3 map to 0 to 3, and any other value throws in the same way as
            // Sl.
            switch (Session)
            {
                case HarmonyCommon.Models.Settings.Session.Session0:
                    sb.Append(" 0");
                    break;
                case HarmonyCommon.Models.Settings.Session.Session1:
                    sb.Append(" 1");
                    break;
                case HarmonyCommon.Models.Settings.Session.Session2:
                    sb.Append(" 2");
                    break;
                case HarmonyCommon.Models.Settings.Session.Session3:
                    sb.Append(" 3");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        if (Target.HasValue)
        {
            sb.Append(" .querytarget");

            // Unlike Sl and Session, an unmapped Target logs a warning and falls back to 0, the
            // same token as A.
            switch (Target)
            {
                case HarmonyCommon.Models.Settings.Target.A:
                    sb.Append(" 0");
                    break;
                case HarmonyCommon.Models.Settings.Target.B:
                    sb.Append(" 1");
                    break;
                case HarmonyCommon.Models.Settings.Target.Ab:
                    sb.Append(" 2");
                    break;
                default:
                    Log.Warning("Query target {QueryTarget} not supported", Target.Value);
                    sb.Append(" 0");
                    break;
            }
        }

        // E.g. Asserted, Session1, B and population 100 give setqueryparams .queryselect 3
        // .querysession 1 .querytarget 1 .population 100.
        if (Population.HasValue)
        {
            sb.Append($" .population {Population.Value}");
        }

        return sb.ToString();
    }
}

/// <summary>
///     SETREGULATORY: Set region or hopping
/// </summary>
public class ZebraCommandSetRegulatory : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.SetRegulatory;

    public string? Region { get; set; }

    public bool? Hopping { get; set; }

    public string? EnabledChannels { get; set; }

    private static readonly ILogger Log = Serilog.Log.ForContext<ZebraCommandSetRegulatory>();

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        // Region and EnabledChannels are skipped when null or empty. Hopping has three states:
        // true gives .hoppingon, false gives .hoppingoff and null gives nothing.
        if (!string.IsNullOrEmpty(Region))
        {
            sb.Append($" .region {Region}");
        }

        if (Hopping.HasValue)
        {
            if (Hopping.Value)
            {
                sb.Append(" .hoppingon");
            }
            else
            {
                sb.Append(" .hoppingoff");
            }
        }

        if (!string.IsNullOrEmpty(EnabledChannels))
        {
            // E.g. Hopping true with EnabledChannels "1 2 3" and no region gives setregulatory
            // .hoppingon .enabledchannels 1 2 3.
            sb.Append($" .enabledchannels {EnabledChannels}");
        }

        return sb.ToString();
    }
}

/// <summary>
///     SETREPORTCONFIG: Set Report options.
/// </summary>
public class ZebraCommandSetReportConfig : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.SetReportConfig;

    public bool? IncFirstSeenTime { get; set; }

    public bool? IncLastSeenTime { get; set; }

    public bool? IncPc { get; set; }

    public bool? IncRssi { get; set; }

    public bool? IncPhase { get; set; }

    public bool? IncChannelIndex { get; set; }

    public bool? IncTagSeenCount { get; set; }

    public bool? Defaults { get; set; }

    public bool? NoExec { get; set; }

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        // NoExec and Defaults return early as in ZebraCommandSetAntennaConfiguration; otherwise
        // all seven report fields are sent.
        if (NoExec == true)
        {
            sb.Append(" .n");
            return sb.ToString();
        }

        if (Defaults == true)
        {
            sb.Append(" .d");
            return sb.ToString();
        }

        // Each field emits either an include or an exclude flag, and null counts as false. E.g.
        // with only IncRssi true the options are .ez .el .ec .ir .ek .eh .es.
        sb.Append(IncFirstSeenTime == true ? " .iz" : " .ez");

        sb.Append(IncLastSeenTime == true ? " .il" : " .el");

        sb.Append(IncPc == true ? " .ic" : " .ec");

        sb.Append(IncRssi == true ? " .ir" : " .er");

        sb.Append(IncPhase == true ? " .ik" : " .ek");

        sb.Append(IncChannelIndex == true ? " .ih" : " .eh");

        sb.Append(IncTagSeenCount == true ? " .is" : " .es");

        return sb.ToString();
    }
}

/// <summary>
///     SETSTARTTRIGGER: Set start trigger.
/// </summary>
public class ZebraCommandSetStartTrigger : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.SetStartTrigger;

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        // Always the same text: setstarttrigger .ignorehandheldtrigger.
        sb.Append(" .ignorehandheldtrigger");

        return sb.ToString();
    }
}

/// <summary>
///     SETSTOPTRIGGER: Set stop trigger.
/// </summary>
public class ZebraCommandSetStopTrigger : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.SetStopTrigger;

    public bool StopOnInventoryRounds { get; set; }

    public int? StopTimeout { get; set; }

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        sb.Append(" .ignorehandheldtrigger");

        // Both stop conditions are always stated, as either enabled or disabled. E.g. StopTimeout
        // 5000 with StopOnInventoryRounds false gives setstoptrigger .ignorehandheldtrigger
        // .enablestopontimeout .stoptimeout 5000 .disablestoponinventorycount.
        if (StopTimeout.HasValue)
        {
            sb.Append($" .enablestopontimeout .stoptimeout {StopTimeout.Value}");
        }
        else
        {
            sb.Append(" .disablestopontimeout");
        }

        // When StopOnInventoryRounds is set, the inventory count is fixed at 2, and no property
        // changes it.
        if (StopOnInventoryRounds)
        {
            sb.Append(" .enablestoponinventorycount .stopinventorycount 2");
        }
        else
        {
            sb.Append(" .disablestoponinventorycount");
        }
        return sb.ToString();
    }
}

/// <summary>
///     SETUNIQUEREPORT: Indicate whether duplicated EPC values should be filtered out
/// </summary>
public class ZebraCommandSetUniqueReport : ZebraCommand
{
    public override ZebraCommandEnum Command => ZebraCommandEnum.SetUniqueReport;

    public bool Enable { get; set; }

    public override string Serialize()
    {
        StringBuilder sb = new ();

        sb.Append(base.Serialize());

        // True sends .e and false sends .a, so an unset Enable sends .a.
        sb.Append(Enable ? " .e" : " .a");

        return sb.ToString();
    }
}
