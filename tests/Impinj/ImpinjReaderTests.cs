/*
 * Connects Impinj peripheral services through settings to an LLRP reader on loopback; rshell
 * commands are served by a script found first on PATH and logged to a temporary file. Start fills
 * in a US regulation and triggered mode, builds the rig, and returns once the reader has received
 * a message of type 24. Tests then read back the rshell log or decode the last LLRP message of
 * type 20 into the RO spec that was sent. PATH and RSHELL_LOG are set per test instance and
 * restored in DisposeAsync.
 */
using System.Runtime.CompilerServices;
using Devices.Llrp;
using Harmony.Tests.Shared;
using HarmonyCommon.Constants;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation;
using HarmonyReaderCommon.Peripherals.Impinj;

namespace Harmony.Tests.Impinj;

/// <summary>
/// Impinj readers from the settings (SettingsConnectionManager → PeripheralManager → the Impinj
/// services) against the LLRP stand-in and the rshell stand-in (stubs/rshell, put first on PATH).
/// In "Network" because PATH, HardwareInformation and App are process-wide.
/// </summary>
[Collection("Network")]
public sealed class ImpinjReaderTests : IAsyncLifetime
{
    /// <summary>
    /// Records every LLRP message it receives with its type and body, and reports its tags and
    /// whether an RO spec is running.
    /// </summary>
    private readonly LlrpReaderStandIn reader = new();
    /// <summary>
    /// Kept so PATH can be restored after the test, since the constructor changes it for the whole
    /// process.
    /// </summary>
    private readonly string path = Environment.GetEnvironmentVariable("PATH") ?? "";
    /// <summary>
    /// Each test instance gets its own log file, which the rshell script finds through RSHELL_LOG.
    /// </summary>
    private readonly string rshellLog = Path.GetTempFileName();
    private PeripheralRig? rig;

    public ImpinjReaderTests()
    {
        // Putting the script folder first makes any rshell started during the test resolve to it.
        Environment.SetEnvironmentVariable("PATH", RShellFolder() + Path.PathSeparator + path);
        Environment.SetEnvironmentVariable("RSHELL_LOG", rshellLog);
    }

    /// <summary>
    /// The folder is found from this source file's compile-time path: tests/Impinj, up two levels,
    /// then stubs/rshell, whatever the working directory is.
    /// </summary>
    private static string RShellFolder([CallerFilePath] string file = "") =>
        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file)!, "../../stubs/rshell"));

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        if (rig != null) await rig.DisposeAsync();
        await reader.DisposeAsync();
        Environment.SetEnvironmentVariable("PATH", path);
        // Setting the variable to null removes it from the process environment.
        Environment.SetEnvironmentVariable("RSHELL_LOG", null);
    }

    /// <summary>
    /// The log is read again on each access, so polling conditions see commands logged since the
    /// last read.
    /// </summary>
    private string[] RShellCommands => File.ReadAllLines(rshellLog);

    /// <summary>Impinj itself is only created in the app; the transition presets always.</summary>
    private async Task<ImpinjPeripheralService> Start(SettingsRfid rfid, PeripheralType type = PeripheralType.Impinj)
    {
        var settings = PeripheralRig.For(type, "127.0.0.1", reader.Port);
        // A test's own regulation is kept, and only a missing one becomes US.
        rfid.RegulationAndFrequencies ??= new SettingsRfidRegulationAndFrequencies { CountryCode = CountriesISO3166.US };
        rfid.Mode = Mode.Triggered;
        settings.Rfid = rfid;
        // Only plain Impinj uses the app-level rig; the transition presets use the default one.
        rig = new PeripheralRig(settings, app: type == PeripheralType.Impinj);
        await rig.WaitConnected();
        // Returns only after a type-24 message has been received, so tests that inspect sent
        // messages start after that point.
        await PeripheralRig.WaitFor(() => reader.Received.Any(m => m.Type == 24));
        return (ImpinjPeripheralService)rig.Peripheral!;
    }

    private AntennaConfigurationParameter[] SentAntennaConfigurations(out AiSpecParameter aiSpec)
    {
        // The last type-20 message is decoded, with the first four body bytes skipped.
        var addRoSpec = reader.Received.Last(m => m.Type == 20).Body;
        // Each byte expands to eight bools, most significant bit first: 0xA0 becomes
        // 1,0,1,0,0,0,0,0, the bit list RoSpecParameter is built from.
        var bits = new LlrpListBool(addRoSpec[4..].SelectMany(b => Enumerable.Range(0, 8).Select(i => (b & (0x80 >> i)) != 0)));
        // These settings must produce exactly one AI spec with one inventory parameter spec, or
        // Single throws.
        aiSpec = (AiSpecParameter)new RoSpecParameter(bits).ListOfSpecs.Single();
        return aiSpec.InventoryParameterSpecs.Single().AntennaConfiguration.ToArray();
    }

    /// <summary>
    /// The search mode comes from the custom extensions of the first air protocol inventory
    /// command, and exactly one must be present.
    /// </summary>
    private static ImpinjInventorySearchModeParameter SearchMode(AntennaConfigurationParameter antenna) =>
        ((C1G2InventoryCommandParameter)antenna.AirProtocolInventoryCommandSettings[0]).CustomExtensionPointList!
        .OfType<ImpinjInventorySearchModeParameter>().Single();

    [Fact]
    public async Task ConnectReadsTheReaderOverRShellAndEnablesTheExtensions()
    {
        var impinj = await Start(new SettingsRfid());

        // Brand, model and serial end up in the process-wide HardwareInformation.
        Assert.Equal(("Impinj", "R700", "370123"), (HardwareInformation.Brand, HardwareInformation.Model, HardwareInformation.Serial));
        Assert.Equal("8.2.0.240", rig!.Backend.ReaderFirmwareVersion);
        Assert.Equal([FrequencyRegulationEnum.FccSection15_247_B, FrequencyRegulationEnum.Etsi302208_865], impinj.RfidCapabilities.SupportedFrequencyRegulations);
        // NTP is reconfigured over rshell before the show commands that read the interface,
        // platform, image and region.
        Assert.Equal(["config network ntp disable", "config network ntp delall", "config network ntp add time.google.com",
            "config network ntp enable", "show rfid interface", "show system platform", "show image summary", "show system region"], RShellCommands.Take(8));
        // LLRP only after RShell: capabilities, config, then IMPINJ_ENABLE_EXTENSIONS and the Impinj capabilities/config.
        var types = reader.Received.Select(m => (int)m.Type).ToList();
        // IndexOf finds first occurrences, so the first 1023 must come after the first 21, and the
        // two messages right after it must be types 1 and 3.
        Assert.True(types.IndexOf(1023) > types.IndexOf(21));
        Assert.Equal([1, 3], types.Skip(types.IndexOf(1023) + 1).Take(2));
    }

    [Fact]
    public async Task SettingsSwitchTheRegionAndSendSearchModeFilterMaskAndRfMode()
    {
        // TagFocus must map to single-target inventory with suppression, AutoFast to RF mode index
        // 1003, and the tag filter to an Impinj select with its own target and action enums.
        await Start(new SettingsRfid
        {
            Target = Target.TagFocus, RadioMode = RadioMode.AutoFast,
            TagFilters = [new SettingsRfidTagFilter { Target = SessionWithSl.InventoriedS1, Action = SelectAction.MatchingAssertSlInventoriedToAAndNotMatchingDoNothing, MemoryBank = MemoryBank.Epc, Pointer = 32, Length = 12, Mask = "E28" }],
        });

        // The US regulation is region 0 while the reader operates in 14: switch and reboot.
        Assert.Equal(["config system region 0", "reboot"], RShellCommands.SkipWhile(c => !c.StartsWith("config system")).Take(2));
        // These settings send only one antenna configuration.
        var antenna = Assert.Single(SentAntennaConfigurations(out _));
        var searchMode = SearchMode(antenna);
        Assert.Equal(ImpinjInventorySearchModeEnum.SingleTargetInventoryWithSuppression, searchMode.InventorySearchMode);
        var select = searchMode.ImpinjCustomSearchModeConfigParameter!.ImpinjCustomSelectParameter!;
        Assert.Equal((ImpinjSelectTargetEnum.InventoriedFlagSession1, ImpinjSelectActionEnum.AssertSLOrA_Noop), (select.Target, select.Action));
        var mask = select.C1G2TagInventoryMaskParameter!;
        // Pointer 32 passes through unchanged.
        Assert.Equal(32, mask.Pointer);
        // 0xE28 as 12 bits, most significant first.
        Assert.Equal("111000101000", string.Concat(mask.TagMask.Cast<bool>().Select(b => b ? '1' : '0')));
        Assert.Equal(1003, ((C1G2InventoryCommandParameter)antenna.AirProtocolInventoryCommandSettings[0]).C1G2RfControl!.ModeIndex);
    }

    [Theory]
    [InlineData(PeripheralType.ImpinjTransitionSales, 1, "3", "SelectSession2ToB")]
    [InlineData(PeripheralType.ImpinjTransitionStock, 4, "2", "SelectSession3ToB")]
    public async Task TransitionPresetsOverrideSessionTargetAntennaAndCustomKey(PeripheralType type, int antennaId, string session, string customKey)
    {
        // The settings ask for session 0, target A and antennas 2 and 3; the preset must override
        // all of them.
        await Start(new SettingsRfid
        {
            Session = Session.Session0, Target = Target.A,
            Antennae = [new SettingsRfidAntenna { AntennaId = 2, Enabled = true }, new SettingsRfidAntenna { AntennaId = 3, Enabled = true }],
        }, type);

        var antenna = Assert.Single(SentAntennaConfigurations(out var aiSpec));
        // Sales reads on antenna 1 with session 3, and stock on antenna 4 with session 2, both in
        // dual-target mode.
        Assert.Equal([antennaId], aiSpec.AntennaIds.Select(a => (int)a));
        Assert.Equal(session, ((C1G2InventoryCommandParameter)antenna.AirProtocolInventoryCommandSettings[0]).C1G2SingulationControl.Session.ToString());
        Assert.Equal(ImpinjInventorySearchModeEnum.DualTargetInventory, SearchMode(antenna).InventorySearchMode);
        // The preset also leaves exactly one entry in the rig's custom settings.
        Assert.Equal(customKey, Assert.Single(rig!.Settings.Settings.Custom).Key);
    }

    /// <summary>The stand-in's tag reports carry no custom parameters: they must still become observations.</summary>
    [Fact]
    public async Task StartGivesArriveActionsForReportsWithoutCustomParametersAndStopEndsReading()
    {
        await Start(new SettingsRfid());

        rig!.Trigger(ReadPointTriggerType.RfidStartReading);
        // The number of distinct EPCs must reach the number of tags the reader reports.
        await PeripheralRig.WaitFor(() => rig.All(ReadPointActionType.RfidArrive).SelectMany(a => a.Rfid.Epcs).Distinct().Count() == reader.Tags.Count);
        rig.Trigger(ReadPointTriggerType.RfidStopReading);

        // Any disabled change in the whole history is enough here, and the reader's RO spec must
        // then be stopped.
        await PeripheralRig.WaitFor(() => rig.All(ReadPointActionType.RfidEnabledChange).Any(a => !a.RfidEnabled.Enabled));
        Assert.False(reader.RoSpecRunning);
    }

    [Fact]
    public async Task AuthenticateAccessGivesTheImpinjAuthenticateResult()
    {
        await Start(new SettingsRfid());

        rig!.Trigger(ReadPointTriggerType.RfidAccess, t =>
        {
            // The stored id identifies the trigger and comes back as TriggerId on the result
            // action.
            t.StoredIdAsString = "0000000000000000000000a1";
            t.RfidAccess = new RfidAccessParameters
            {
                TargetEpc = new Epc(reader.Tags[0]),
                Authenticate = new RfidAuthenticateParameters { SendResponse = RfidAuthenticateSendResponseEnum.Send, Message = "0102ABCD" },
            };
        });

        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.RfidAccessResult) != null);
        var result = rig.Seen(ReadPointActionType.RfidAccessResult)!;
        Assert.Equal("0000000000000000000000a1", result.TriggerId);
        // The reader answers the authenticate message with the same bytes, which the result
        // carries as AuthenticationResponse along with the tag's EPC.
        Assert.Equal((RfidAccessOperationType.Authenticate, RfidAccessResultType.Success, "0102ABCD", reader.Tags[0]),
            (result.RfidAccessResult.Operation, result.RfidAccessResult.Result, result.RfidAccessResult.AuthenticationResponse, result.RfidAccessResult.AccessedEpc.Hexadecimal));
    }

    [Fact]
    public async Task RebootFirmwareUpdateAndNtpCheckGoThroughRShell()
    {
        var impinj = await Start(new SettingsRfid { RegulationAndFrequencies = new SettingsRfidRegulationAndFrequencies { FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_865 } });
        // With this regulation no reboot happens at connect, so the first reboot in the log comes
        // from the trigger.
        Assert.DoesNotContain("reboot", RShellCommands);

        rig!.Trigger(ReadPointTriggerType.Reboot);
        await PeripheralRig.WaitFor(() => RShellCommands.Contains("reboot"));

        rig.Trigger(ReadPointTriggerType.UpdateDeviceFirmware, t => t.UpdateDeviceFirmware = new UpdateDeviceFirmwareParameters { Version = "8.3.0" });
        // The update issues its own reboot, so the count reaches two.
        await PeripheralRig.WaitFor(() => RShellCommands.Count(c => c == "reboot") == 2);
        var upgrade = RShellCommands.SkipWhile(c => !c.StartsWith("config image upgrade")).ToArray();
        Assert.EndsWith("/Impinj/r700_octane_production-8.3.0.upgx", upgrade[0]);
        // The upgrade command ends with the versioned image path, and exactly these two commands
        // follow it, with nothing after.
        Assert.Equal(["show image summary", "reboot"], upgrade[1..]);

        (List<string?>? Servers, bool? Synchronised) ntp = default;
        ((IPeripheralNtpInterface)impinj).OnNtpInformationChanged += (servers, synchronised) => ntp = (servers, synchronised);
        // The check reports through OnNtpInformationChanged rather than a return value, so the
        // handler captures the servers and the state before the asserts.
        await ((IPeripheralNtpInterface)impinj).NtpSynchronisedCheck();
        Assert.Equal(["127.0.0.1"], ntp.Servers);
        Assert.True(ntp.Synchronised);
    }
}
