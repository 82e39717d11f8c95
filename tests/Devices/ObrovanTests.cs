/*
 * Connects the Obrovan ID POS 2 peripheral through settings to a WebSocket device on a fixed
 * loopback port, then checks the messages the device received and the read point actions the rig
 * saw. Enabled reads the latest RfidEnabledChange, and StartReading waits for it to turn true,
 * which the reading tests need before they drive the pad's errors and stops.
 */
using Devices.Obrovan;
using Harmony.Tests.Shared;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;

namespace Harmony.Tests.Devices;

/// <summary>
/// Obrovan ID POS 2 pad from the settings on ws://127.0.0.1 (JSON messages, newline added by the transport).
/// </summary>
[Collection("Network")]
public sealed class ObrovanTests : IAsyncLifetime
{
    /// <summary>
    /// The port is fixed rather than picked free, so the shared Network collection is what keeps
    /// other tests from using it at the same time.
    /// </summary>
    private const int Port = 20921;
    private ObrovanIdPos2Device device = null!;
    private PeripheralRig rig = null!;

    public async Task InitializeAsync()
    {
        // The device is listening before the rig is built, so the first connection attempt can
        // succeed.
        device = await ObrovanIdPos2Device.StartAsync(Port);
        rig = new PeripheralRig(PeripheralRig.For(PeripheralType.ObrovanIdPos2, "127.0.0.1", Port));
        await rig.WaitConnected();
    }

    public async Task DisposeAsync()
    {
        await rig.DisposeAsync();
        await device.DisposeAsync();
    }

    /// <summary>
    /// Null until any RfidEnabledChange is seen. Seen gives the latest action of the type, which is
    /// how this flips from true to false on stop.
    /// </summary>
    private bool? Enabled => rig.Seen(ReadPointActionType.RfidEnabledChange)?.RfidEnabled.Enabled;

    private async Task StartReading()
    {
        rig.Trigger(ReadPointTriggerType.RfidStartReading);
        await PeripheralRig.WaitFor(() => Enabled == true);
    }

    [Fact]
    public async Task ConnectIdentifiesThePad()
    {
        await PeripheralRig.WaitFor(() => !device.ReceivedMessages.IsEmpty);
        // The identify request must be the first message the pad receives.
        Assert.Equal("{\"identify\":{}}", device.ReceivedMessages.First());
    }

    [Fact]
    public async Task StartGivesArriveForScannedTagsAndStopFinalizes()
    {
        await StartReading();

        // Arrivals are counted across all actions, since the two tags may come in one action or in
        // several.
        await PeripheralRig.WaitFor(() => rig.All(ReadPointActionType.RfidArrive).SelectMany(a => a.Rfid.Epcs).Count() == 2);
        Assert.Equal(device.Tags.Select(t => new Epc(t)).ToHashSet(),
            rig.All(ReadPointActionType.RfidArrive).SelectMany(a => a.Rfid.Epcs).ToHashSet());

        rig.Trigger(ReadPointTriggerType.RfidStopReading);

        await PeripheralRig.WaitFor(() => Enabled == false);
        Assert.Contains(device.ReceivedMessages, m => m.Contains("finalize_transaction"));
    }

    [Fact]
    public async Task ErrorMinus10FromThePadStopsReading()
    {
        await StartReading();

        await device.SendErrorAsync(-10, "Scan timed out");

        await PeripheralRig.WaitFor(() => Enabled == false);
        Assert.Contains(device.ReceivedMessages, m => m.Contains("abort"));
    }

    [Fact]
    public async Task OtherErrorsKeepReadingUntilThePadStops()
    {
        await StartReading();

        // Codes other than -10 leave reading on; only the pad's own stopped-scan message ends it,
        // and then a single abort is sent rather than one per error.
        await device.SendErrorAsync(-9, "Busy");
        await device.SendErrorAsync(-3, "Antenna fault");
        await device.SendStoppedScanAsync();

        await PeripheralRig.WaitFor(() => Enabled == false && device.ReceivedMessages.Any(m => m.Contains("abort")));
        Assert.Single(device.ReceivedMessages, m => m.Contains("abort"));
    }
}
