using System.Net;
using Devices.Llrp;
using Devices.ZebraRm;
using Harmony.Tests.Shared;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Models;
using HarmonyReaderCommon.Peripherals.Zebra.FxRfid;
using HarmonyReaderCommon.Transport;

namespace Harmony.Tests.ZebraFx;

/// <summary>
/// A Zebra FX reader on 127.0.0.1: LLRP against the LLRP reader stand-in (port through the
/// settings) and Reader Management against the RM stand-in on port 80 (https is refused, so the
/// service falls back to http). In the app it comes from the settings (SettingsConnectionManager →
/// PeripheralManager); the on-reader branches (App false) run on the service itself.
/// </summary>
[Collection("Network")]
public sealed class ZebraFxReaderTests : IAsyncLifetime
{
    private const ushort AddRoSpec = 20, EnableRoSpec = 24, GetReaderCapabilities = 1, KeepaliveAck = 72;
    private readonly LlrpReaderStandIn llrp = new();
    private readonly bool wasApp = HardwareInformation.App, wasFirstBoot = HardwareInformation.IsFirstBoot;
    /// <summary>
    /// Cancelled first in DisposeAsync; it ends the on-reader service's Run loop and the second
    /// backend run of the LED test.
    /// </summary>
    private readonly CancellationTokenSource run = new();
    /// <summary>
    /// Assigned in InitializeAsync, which xUnit runs for each test instance before the test, so it
    /// is set inside every test.
    /// </summary>
    private ZebraRmDevice rm = null!;
    private PeripheralRig? rig;
    private ZebraFxPeripheralService? onReader;

    public async Task InitializeAsync() => rm = await ZebraRmDevice.StartAsync(IPAddress.Loopback);

    public async Task DisposeAsync()
    {
        run.Cancel();
        if (rig != null) await rig.DisposeAsync();
        if (onReader != null) await onReader.DisposeAsync();
        await llrp.DisposeAsync();
        await rm.DisposeAsync();
        HardwareInformation.App = wasApp;
        HardwareInformation.IsFirstBoot = wasFirstBoot;
    }

    private static Task WaitFor(Func<bool> condition, int timeoutMs = 8000) => PeripheralRig.WaitFor(condition, timeoutMs);

    /// <summary>The app's way: settings → SettingsConnectionManager → PeripheralManager → connected, settings applied.</summary>
    private async Task<ZebraFxPeripheralService> StartFromSettings()
    {
        rig = new PeripheralRig(PeripheralRig.For(PeripheralType.Zebra, "127.0.0.1", llrp.Port), app: true);
        await rig.WaitConnected(15000);
        // Waiting for ENABLE_ROSPEC means the ROSpec has already been added, so LastRoSpec finds
        // an ADD_ROSPEC message instead of Last throwing.
        await WaitFor(() => llrp.Received.Any(m => m.Type == EnableRoSpec));
        return (ZebraFxPeripheralService)rig.Peripheral!;
    }

    /// <summary>On the reader (App false) SettingsConnectionManager skips the type, so the service runs alone.</summary>
    private async Task<ZebraFxPeripheralService> StartOnReader()
    {
        HardwareInformation.App = false;
        // Set before the service is built, so the on-reader branch gets a new, empty folder for
        // each test.
        HardwareInformation.LocationPath = Directory.CreateTempSubdirectory("zebrafx-tests").FullName;
        onReader = new ZebraFxPeripheralService(new EthernetTcpTransport(
            new EthernetTcpTransportParameters { Address = "127.0.0.1", Port = llrp.Port }));
        // Not awaited: Run keeps going until run is cancelled in DisposeAsync, so the test polls
        // ConnectionState instead.
        _ = onReader.Run(run.Token);
        await WaitFor(() => onReader.ConnectionState == ConnectionStateEnum.Connected, 15000);
        return onReader;
    }

    /// <summary>
    /// Tries every start from 0 to data.Length minus part.Length; 40 bytes of data and an 8-byte
    /// part give 33 windows. part must not be longer than data, or Range gets a negative count and
    /// throws.
    /// </summary>
    private static bool Contains(byte[] data, params byte[] part) =>
        Enumerable.Range(0, data.Length - part.Length + 1).Any(i => data.AsSpan(i, part.Length).SequenceEqual(part));

    /// <summary>
    /// Body of the most recent ADD_ROSPEC, so after ApplySettings it holds the newest mode index.
    /// </summary>
    private byte[] LastRoSpec() => llrp.Received.Last(m => m.Type == AddRoSpec).Body;

    // C1G2RFControl (TLV 335, length 8) with the mode index, then tari 0.
    private static byte[] RfControl(byte modeIndex) => [0x01, 0x4F, 0x00, 0x08, 0x00, modeIndex, 0x00, 0x00];

    [Fact]
    public async Task ConnectLogsInAndReadsTheReaderDetailsAndRegions()
    {
        var zebra = await StartFromSettings();

        // One login for the whole connect sequence: every later RM operation reuses that session.
        Assert.Equal(1, rm.LoginCount);
        // Only the first six operations are compared, in this order; LED changes and others may
        // follow them.
        Assert.Equal(["doLogin", "setUserLED", "getReaderDetails", "getNetworkInterfaceSettings", "getSupportedRegionList", "getActiveRegion"],
            rm.Operations.Take(6));
        Assert.Equal("FX9600 4 Ports", HardwareInformation.Model);
        Assert.Equal("84:24:8D:F0:A1:B2", HardwareInformation.MacAddress);
        Assert.Equal("3.10.30", rig!.Backend.ReaderFirmwareVersion);
        Assert.Equal([FrequencyRegulationEnum.Etsi302208_865, FrequencyRegulationEnum.FccSection15_247_B],
            zebra.RfidCapabilities.SupportedFrequencyRegulations);
        // In the app the reader's NTP and autostart are left alone.
        Assert.DoesNotContain("setNTPConfig", rm.Operations);
        Assert.DoesNotContain("autostarUserApp", rm.Operations);
        // The ROSpec has the FCC mode index of the active region and the Zebra (vendor 161) extensions.
        Assert.True(Contains(LastRoSpec(), RfControl(17)));
        // Byte sequences matched anywhere in the ROSpec body; 0xA1 is 161, the last byte of a
        // four-byte vendor number.
        Assert.True(Contains(LastRoSpec(), 0x03, 0xFF));
        Assert.True(Contains(LastRoSpec(), 0x00, 0x00, 0x00, 0xA1));
    }

    [Fact]
    public async Task StartReadingGivesArriveActionsAndStopEndsIt()
    {
        var zebra = await StartFromSettings();

        rig!.Trigger(ReadPointTriggerType.RfidStartReading);
        await WaitFor(() => rig.Seen(ReadPointActionType.RfidArrive) != null);
        Assert.True(zebra.RfidEnabled);
        Assert.Contains(rig.All(ReadPointActionType.RfidArrive).SelectMany(a => a.Rfid.Epcs).Select(e => e.ToString()),
            epc => llrp.Tags.Contains(epc, StringComparer.OrdinalIgnoreCase));
        Assert.True(rig.Seen(ReadPointActionType.RfidEnabledChange)!.RfidEnabled.Enabled);

        rig.Trigger(ReadPointTriggerType.RfidStopReading);
        // With ?. and == false, a missing change gives null, which is not false, so the wait ends
        // only on a change with Enabled false.
        await WaitFor(() => rig.Seen(ReadPointActionType.RfidEnabledChange)?.RfidEnabled.Enabled == false);
        Assert.False(llrp.RoSpecRunning);
    }

    [Fact]
    public async Task StatusLedFollowsBackendConnectionAndReading()
    {
        var zebra = await StartFromSettings();
        // Connecting: yellow blinking; connected with the backend, not reading: yellow.
        Assert.Equal("yellow blinking", rm.Leds.First());
        await WaitFor(() => rm.Leds.LastOrDefault() == "yellow");

        // A backend run cancelled at once ends its session; after that the LED is expected to
        // blink red.
        using var session = new CancellationTokenSource();
        var backendRun = rig!.Backend.Run(session.Token);
        session.Cancel();
        await backendRun;
        await WaitFor(() => rm.Leds.LastOrDefault() == "red blinking");

        rig.Trigger(ReadPointTriggerType.RfidStartReading);
        await WaitFor(() => zebra.RfidEnabled);
        // Run with run's token, so it lasts until DisposeAsync; with reading on and the backend
        // connected, green is expected.
        _ = rig.Backend.Run(run.Token);
        await WaitFor(() => rm.Leds.Contains("green"));
    }

    [Fact]
    public async Task RebootAfterAnExpiredSessionLogsInAgain()
    {
        await StartFromSettings();
        // The expired session forces the reboot request to log in again, which is the second login
        // counted below.
        rm.ExpireSession();

        rig!.Trigger(ReadPointTriggerType.Reboot);

        await WaitFor(() => rm.RebootCount == 1);
        Assert.Equal(2, rm.LoginCount);
    }

    [Fact]
    public async Task FirmwareUpdatePollsTheProgressUntilItIsWritten()
    {
        await StartFromSettings();

        rig!.Trigger(ReadPointTriggerType.UpdateDeviceFirmware,
            t => t.UpdateDeviceFirmware = new UpdateDeviceFirmwareParameters { Version = "3.10.31" });

        // Waits for the second poll; the check after the delay shows that no third poll follows.
        await WaitFor(() => rm.FirmwareProgressPolls == 2);
        Assert.EndsWith("/3.10.31", rm.FirmwareImageUrl);
        Assert.Equal(["setFirmwareUpdateParams", "doFirmwareUpdate", "getFirmwareUpdateProgress"],
            rm.Operations.SkipWhile(o => o != "setFirmwareUpdateParams").Take(3));
        // 100 % and "Writing" end the loop.
        await Task.Delay(1200);
        Assert.Equal(2, rm.FirmwareProgressPolls);
    }

    [Fact]
    public async Task KeepaliveWatchdogDisconnectsWhenTheReaderGoesQuiet()
    {
        await StartFromSettings();
        // A KEEPALIVE_ACK shows keepalives are flowing before they are paused, so the watchdog has
        // something to miss.
        await WaitFor(() => llrp.Received.Any(m => m.Type == KeepaliveAck), 15000);

        llrp.KeepalivesPaused = true;

        // 30 s without KEEPALIVE: disconnect (LED off), then the run loop connects again.
        await WaitFor(() => rm.Leds.Contains("off"), 40000);
        // One GET_READER_CAPABILITIES is sent per connect, so a second one marks the reconnect.
        await WaitFor(() => llrp.Received.Count(m => m.Type == GetReaderCapabilities) == 2, 20000);
    }

    [Fact]
    public async Task OnTheReaderConnectSetsTheNtpServerAndAutostartOnFirstBoot()
    {
        // Set before StartOnReader so the first connect runs the first-boot branch.
        HardwareInformation.IsFirstBoot = true;

        await StartOnReader();

        Assert.Equal("HarmonyReader", rm.AutostartApp);
        Assert.Equal([DeviceOptions.NtpServer], rm.NtpServers);
        Assert.Equal(1, rm.SaveCount);
        Assert.False(rm.ConfigChanged);
    }

    [Fact]
    public async Task OnTheReaderSettingsSetTheRegionAndChannelsOnce()
    {
        var zebra = await StartOnReader();
        var settings = new SettingsRoot
        {
            Rfid = new SettingsRfid
            {
                RegulationAndFrequencies = new SettingsRfidRegulationAndFrequencies
                    { FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_865, ActiveFrequencies = [865.7m, 867.5m] },
                Antennae = [new SettingsRfidAntenna { AntennaId = 1, Enabled = true }],
            },
        };
        // Saves made during connect are counted first, so only the one from ApplySettings is
        // checked.
        var saves = rm.SaveCount;

        await zebra.ApplySettings(settings);

        Assert.Equal(("European Union", "EU 302.208"), (rm.ActiveRegionName, rm.ActiveStandardName));
        Assert.Equal(["1", "4"], rm.ChannelsUsed);
        Assert.Equal(saves + 1, rm.SaveCount);
        // The ROSpec now uses the ETSI mode index.
        Assert.True(Contains(LastRoSpec(), RfControl(19)));

        // The same region and channels again: nothing is set.
        await zebra.ApplySettings(settings);
        // A single setActiveRegion across all operations shows the second, identical ApplySettings
        // sent none.
        Assert.Single(rm.Operations, o => o == "setActiveRegion");
    }
}
