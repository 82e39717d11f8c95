/*
 * Checks shared library pieces without any device or network. Scope strings round-trip, and RFID
 * regulations are looked up by country code. A read-point trigger must survive MessagePack and
 * JSON through the shared serializer options, default settings must survive JSON, and hex helpers
 * turn strings into words and numbers.
 */
using HarmonyCommon;
using HarmonyCommon.Constants;
using HarmonyCommon.Enums;
using HarmonyCommon.Extensions;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.Settings;
using HarmonyCommon.Models.Tokens;
using MessagePack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Harmony.Tests.Common;

public class CommonJobTests
{
    [Fact]
    public void Scopes_RoundTripThroughTheirStrings()
    {
        var scopes = Enum.GetValues<HarmonyScope>();
        // The count is fixed, so adding or removing a scope fails here until the number is
        // updated.
        Assert.Equal(62, scopes.Length);
        foreach (var scope in scopes)
        {
            // Each scope must turn into a string that parses back to the same scope, so no two
            // scopes may share a string.
            Assert.Equal(scope, HarmonyScopeExtensions.FromStandardScopeString(scope.AsStandardScopeString()));
        }
        Assert.Equal(37, HarmonyScopeExtensions.AllowedApiTokenScopes.Count);
        // The parse accepts this upper-case "READ" prefix.
        Assert.Equal(HarmonyScope.HookJobRead, HarmonyScopeExtensions.FromStandardScopeString("READ:hookjobs"));
        // An unknown scope makes the Try form return false instead of throwing.
        Assert.False(HarmonyScopeExtensions.TryFromStandardScopeString("read:nothing", out _));
    }

    [Fact]
    public void Regulations_AreFoundByCountryCode()
    {
        Assert.Equal([FrequencyRegulationEnum.Etsi302208_865],
            RfidRegulatory.GetRfidRegulationsByCountry(CountriesISO3166.NL.ToString()));
        Assert.Equal([FrequencyRegulationEnum.FccSection15_247_B], RfidRegulatory.GetRfidRegulationsByCountry("US"));
        Assert.Contains(FrequencyRegulationEnum.Etsi302208_916_2Channel, RfidRegulatory.GetRfidRegulationsByCountry("IT"));
        Assert.Contains(FrequencyRegulationEnum.Etsi302208_916_3Channel, RfidRegulatory.GetRfidRegulationsByCountry("FR"));
        // The lookup is case-sensitive: lower-case "nl" finds nothing, so callers must pass the
        // upper-case code that the CountriesISO3166 names give.
        Assert.Empty(RfidRegulatory.GetRfidRegulationsByCountry("nl"));
        // Every country of the table is a code the settings can select.
        Assert.All(RfidRegulatory.CountryRegulationCombinations,
            c => Assert.True(Enum.TryParse<CountriesISO3166>(c.CountryIso3166, out _), c.CountryIso3166));
        // China's channels, selected by index, all lie in its 920.625-924.375 MHz band.
        Assert.All(RfidRegulatory.FrequencyRegulations.Single(r => r.FrequencyRegulation == FrequencyRegulationEnum.China_920).ChannelsInMhz,
            channel => Assert.InRange(channel, 920.625M, 924.375M));
    }

    /// <summary>
    /// Fills each nested part of a trigger: a free JSON token, a TID, an EPC with an explicit PC
    /// word and a GPO list. Both serializers must then carry every one of these kinds.
    /// </summary>
    private static ReadPointTrigger MakeTrigger() => new()
    {
        Type = ReadPointTriggerType.RfidAccess,
        AdditionalInformation = JToken.Parse("{\"batch\":7,\"note\":\"x\"}"),
        RfidAccess = new RfidAccessParameters
        {
            TargetTid = new Tid("E2801105", 0),
            Write = new RfidWriteParameters { Epc = new Epc("3034257BF7194E4000001A85", new PcWord(0x3000)) },
        },
        Gpo = [new GpioState(2, true)],
    };

    private static void AssertSameTrigger(ReadPointTrigger copy)
    {
        Assert.Equal(ReadPointTriggerType.RfidAccess, copy.Type);
        Assert.Equal(7, (int)copy.AdditionalInformation["batch"]!);
        // The EPC equals one built without a PC word, yet the next assert still finds the PC, so
        // EPC equality here does not depend on the PC.
        Assert.Equal(new Epc("3034257BF7194E4000001A85"), copy.RfidAccess.Write.Epc);
        Assert.Equal((ushort)0x3000, copy.RfidAccess.Write.Epc.Pc!.Value);
        // The model number is the low 12 bits of the TID's first 32 bits: 0xE2801105 & 0xFFF =
        // 0x105.
        Assert.Equal(0x105u, copy.RfidAccess.TargetTid.ModelNumber);
        Assert.True(copy.Gpo.Single() is { PortNumber: 2, Level: true });
    }

    [Fact]
    public void Trigger_RoundTripsOverMessagePack()
    {
        var options = HarmonySerializerOptions.GetMessagePackSerializerOptions;
        var bytes = MessagePackSerializer.Serialize(MakeTrigger(), options);
        AssertSameTrigger(MessagePackSerializer.Deserialize<ReadPointTrigger>(bytes, options));
    }

    [Fact]
    public void Trigger_RoundTripsOverJson()
    {
        var settings = HarmonySerializerOptions.GetJsonSerializerOptions;
        var json = JsonConvert.SerializeObject(MakeTrigger(), settings);
        // The shared JSON settings write property names camel-cased.
        Assert.Contains("\"rfidAccess\"", json);
        AssertSameTrigger(JsonConvert.DeserializeObject<ReadPointTrigger>(json, settings)!);
    }

    [Fact]
    public void DefaultSettings_SetRfidAndFilter()
    {
        // The defaults go out and back through JSON, so the asserts see them as they come back
        // rather than only as built.
        var json = JsonConvert.SerializeObject(SettingsRoot.GetDefault(), HarmonySerializerOptions.GetJsonSerializerOptions);
        var settings = JsonConvert.DeserializeObject<SettingsRoot>(json, HarmonySerializerOptions.GetJsonSerializerOptions)!;

        // The enum is written by name, not number, and the space after the colon comes from
        // indented output.
        Assert.Contains("\"session\": \"Session1\"", json);
        Assert.Equal(Mode.Continuous, settings.Rfid.Mode);
        Assert.Equal(20, settings.Rfid.OutputPower);
        Assert.Equal(Target.A, settings.Rfid.Target);
        Assert.Equal(3, settings.ObservationFilter.TimeToLeave);
        // Default settings carry no GPIO behaviour at all.
        Assert.Null(settings.GpioBehaviour);
    }

    [Fact]
    public void HexStrings_ConvertToWordsAndNumbers()
    {
        // "0102abcd" splits into 16-bit words of four hex digits each, 0x0102 and 0xABCD.
        // Lower-case input is accepted, and ToHexString writes upper-case.
        Assert.Equal([0x0102, 0xABCD], "0102abcd".ToWordList());
        Assert.Equal(0xDEADBEEFu, "DEADBEEF".ToUInt());
        Assert.Equal("0102ABCD", "0102abcd".ToWordList().ToHexString());
        var regulations = new List<FrequencyRegulationEnum>();
        regulations.AddIfNotExists(FrequencyRegulationEnum.China_920);
        // The second add of the same value leaves the list unchanged.
        regulations.AddIfNotExists(FrequencyRegulationEnum.China_920);
        Assert.Single(regulations);
    }
}
