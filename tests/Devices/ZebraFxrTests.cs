/*
 * Connects a Zebra FXR peripheral through settings to a device serving REST and WebSocket on port
 * 443 of a loopback address, using the app-level rig. Start takes the address, which decides
 * whether a login happens, applies any settings change before the rig is built, and waits until
 * the device has counted one connection. Tests then either read back the logged REST requests
 * through LastBody, or drive triggers and heartbeats and check the resulting read point actions.
 */
using System.Net;
using Devices.ZebraFxr;
using Harmony.Tests.Shared;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using Newtonsoft.Json.Linq;

namespace Harmony.Tests.Devices;

/// <summary>
/// Zebra FXR (IoT Connector REST + WSS on port 443) from the settings; 127.0.0.2 is a remote
/// reader (login), 127.0.0.1 the reader itself (no login).
/// </summary>
[Collection("Network")]
public sealed class ZebraFxrTests : IAsyncLifetime
{
    private ZebraFxrDevice device = null!;
    private PeripheralRig rig = null!;

    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>
    /// GPI change actions are switched on for every test so heartbeats can turn GPI changes into
    /// actions. set runs after that, so a test can still override it.
    /// </summary>
    private async Task Start(string address = "127.0.0.2", Action<SettingsRoot>? set = null)
    {
        device = await ZebraFxrDevice.StartAsync(IPAddress.Parse(address));
        var settings = PeripheralRig.For(PeripheralType.ZebraFxr, address, 443);
        settings.GpioBehaviour = new SettingsGpioBehaviour { GpiChangeActionEnabled = true };
        set?.Invoke(settings);
        rig = new PeripheralRig(settings, app: true);
        await rig.WaitConnected();
        // Tests begin only after the device side has registered exactly one connection.
        await PeripheralRig.WaitFor(() => device.ConnectionCount == 1);
    }

    public async Task DisposeAsync()
    {
        // Start may never have run, or may have failed before assigning these, hence the null
        // checks.
        if (rig != null) await rig.DisposeAsync();
        if (device != null) await device.DisposeAsync();
    }

    /// <summary>
    /// Returns the latest body sent for a given method and path, parsed as JSON, or null if that
    /// request was never made.
    /// </summary>
    private JObject? LastBody(string request) =>
        device.Requests.Where(r => r.Request == request).Select(r => JObject.Parse(r.Body)).LastOrDefault();

    [Theory]
    [InlineData("127.0.0.2", 1)]
    [InlineData("127.0.0.1", 0)]
    public async Task ConnectLogsInWhenRemoteAndReadsCapabilitiesAndFirmware(string address, int logins)
    {
        await Start(address);

        Assert.Equal(logins, device.LoginCount);
        var rfid = (IPeripheralRfidInterface)rig.Peripheral!;
        Assert.Equal(4, rfid.RfidCapabilities.AntennaCount);
        Assert.Equal(30m, rfid.RfidCapabilities.MaximumOutputPowerInDbm);
        Assert.Equal([FrequencyRegulationEnum.Etsi302208_865], rfid.RfidCapabilities.SupportedFrequencyRegulations);
        Assert.Equal(4, ((IPeripheralGpioInterface)rig.Peripheral!).GpioCapabilities.GpiCount);
        Assert.Equal("3.24.9", rig.Backend.ReaderFirmwareVersion);
        Assert.Equal("FXR90", HardwareInformation.Model);
    }

    [Fact]
    public async Task SettingsSetModeAndRegion()
    {
        await Start(set: s =>
        {
            s.Rfid.OutputPower = 25;
            s.Rfid.Session = Session.Session2;
            s.Rfid.Target = Target.A;
            s.Rfid.RegulationAndFrequencies = new SettingsRfidRegulationAndFrequencies
                { FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_865, ActiveFrequencies = [865.7m, 866.3m] };
        });

        // Only the region body is awaited, and the mode body is then dereferenced directly, which
        // relies on the mode having been sent no later than the region.
        await PeripheralRig.WaitFor(() => LastBody("PUT /cloud/region") != null);
        var mode = LastBody("PUT /cloud/mode")!;
        // Output power 25 is applied to each of the four antennas, and Session2 with Target A
        // become S2 and A in the first query.
        Assert.Equal([1, 2, 3, 4], mode["antennas"]!.Values<int>());
        Assert.All(mode["transmitPower"]!.Values<decimal>(), p => Assert.Equal(25m, p));
        Assert.Equal("S2", mode["query"]![0]!["session"]);
        Assert.Equal("A", mode["query"]![0]!["target"]);
        var region = LastBody("PUT /cloud/region")!;
        Assert.Equal("EU 302.208", region["standardname"]);
        // Channels are sent in kHz: 865.7 MHz × 1000 = 865700, and 866.3 MHz gives 866300.
        Assert.Equal([865700, 866300], region["channeldata"]!.Values<int>());
    }

    [Fact]
    public async Task StartStopGivesArriveActionsFromWebSocketData()
    {
        await Start();

        rig.Trigger(ReadPointTriggerType.RfidStartReading);

        // EPCs may repeat across reports, so distinct EPCs are counted before the comparison with
        // the device's two tags.
        await PeripheralRig.WaitFor(() => rig.All(ReadPointActionType.RfidArrive).SelectMany(a => a.Rfid.Epcs).Distinct().Count() == 2);
        Assert.Equal(device.Tags.Select(t => new Epc(t)).ToHashSet(),
            rig.All(ReadPointActionType.RfidArrive).SelectMany(a => a.Rfid.Epcs).ToHashSet());
        Assert.True(rig.Seen(ReadPointActionType.RfidEnabledChange)!.RfidEnabled.Enabled);

        rig.Trigger(ReadPointTriggerType.RfidStopReading);

        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.RfidEnabledChange)!.RfidEnabled.Enabled == false);
        Assert.False(device.Reading);
    }

    [Fact]
    public async Task GpoSetAndHeartbeatGivesGpiAndAntennaChanges()
    {
        await Start();

        // A GPO trigger carries a port and a level, and port 2 going high must reach the device's
        // GPO state.
        rig.Trigger(ReadPointTriggerType.GpoChange, t => t.Gpo = [new GpioState(2, true)]);
        await PeripheralRig.WaitFor(() => device.Gpo[2]);

        // Heartbeats before and after changing the device's GPI 1 and antenna 2 let the changes
        // show as differences; only GPI 1 appears in the GPI action.
        await device.SendHeartbeatAsync();
        device.Gpi[1] = true;
        device.AntennaConnected[2] = false;
        await device.SendHeartbeatAsync();

        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.GpiChange) != null
                                          && rig.Seen(ReadPointActionType.RfidAntennaConnectionChanged) != null);
        var gpi = Assert.Single(rig.Seen(ReadPointActionType.GpiChange)!.Gpi);
        Assert.Equal((1, true), (gpi.PortNumber, gpi.Level));
        Assert.Contains(rig.All(ReadPointActionType.RfidAntennaConnectionChanged),
            a => a.RfidAntennaConnectionChangedPort == 2 && a.RfidAntennaConnectionChangedNewState == false);
    }

    [Fact]
    public async Task RebootAndFirmwareUpdateReachTheReader()
    {
        await Start();

        rig.Trigger(ReadPointTriggerType.Reboot);
        // Both triggers are sent back to back, and the firmware request's URL must end with the
        // requested version.
        rig.Trigger(ReadPointTriggerType.UpdateDeviceFirmware, t => t.UpdateDeviceFirmware = new UpdateDeviceFirmwareParameters { Version = "3.25.1" });

        await PeripheralRig.WaitFor(() => LastBody("PUT /cloud/os") != null);
        Assert.Contains(device.Requests, r => r.Request == "PUT /cloud/reboot");
        Assert.EndsWith("/3.25.1", (string)LastBody("PUT /cloud/os")!["Url"]!);
    }

    [Fact]
    public async Task ExpiredLoginIsRenewedOnce()
    {
        await Start();
        // With the token expired, the next REST call needs a new login, so the count goes from the
        // one made at connect to exactly two.
        device.ExpireToken();

        rig.Trigger(ReadPointTriggerType.GpoChange, t => t.Gpo = [new GpioState(3, true)]);

        await PeripheralRig.WaitFor(() => device.Gpo[3]);
        Assert.Equal(2, device.LoginCount);
    }
}
