/*
 * Runs the Zebra FS peripheral from settings against ZebraFsDevice on loopback. Each test sends a
 * barcode-read trigger and checks the action that comes back. The device is set to give a code, no
 * code, a delayed answer or a dropped command link. Setup waits for both the command and the
 * result connection, because the device writes results only to result clients that are already
 * connected.
 */
using Devices.ZebraFs;
using Harmony.Tests.Shared;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;

namespace Harmony.Tests.Devices;

/// <summary>
/// Zebra FS camera from the settings on 127.0.0.1: trigger on the command port, results on 25250.
/// </summary>
[Collection("Network")]
public sealed class ZebraFsTests : IAsyncLifetime
{
    private const int CommandPort = 20107;
    private ZebraFsDevice device = null!;
    private PeripheralRig rig = null!;

    public async Task InitializeAsync()
    {
        device = new ZebraFsDevice(CommandPort);
        rig = new PeripheralRig(PeripheralRig.For(PeripheralType.ZebraFs, "127.0.0.1", CommandPort));
        await rig.WaitConnected();
        await PeripheralRig.WaitFor(() => device.ResultConnectionCount == 1);
    }

    public async Task DisposeAsync()
    {
        await rig.DisposeAsync();
        await device.DisposeAsync();
    }

    [Fact]
    public async Task BarcodeTriggerGivesTheCodeTheCameraReads()
    {
        rig.Trigger(ReadPointTriggerType.BarcodeRead);

        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.BarcodeRead) != null);
        var barcode = rig.Seen(ReadPointActionType.BarcodeRead)!.Barcode;
        Assert.Equal("4901234567894", barcode.Value);
        Assert.Equal(BarcodeType.Ean13, barcode.Type);
        // Exactly one TRIGGER reached the device, and nothing else came on the command port.
        Assert.Equal(["TRIGGER"], device.ReceivedCommands);
    }

    [Fact]
    public async Task NoCodeInViewGivesNoBarcodeRead()
    {
        device.Barcode = null;

        rig.Trigger(ReadPointTriggerType.BarcodeRead);

        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.NoBarcodeRead) != null);
        Assert.Null(rig.Seen(ReadPointActionType.BarcodeRead));
    }

    [Fact]
    public async Task ATriggerWhileAReadIsPendingIsSentOnceThatReadIsIn()
    {
        // The device now records triggers without answering them, which leaves the first read
        // pending.
        device.AnswersTriggers = false;
        rig.Trigger(ReadPointTriggerType.BarcodeRead);
        await PeripheralRig.WaitFor(() => device.ReceivedCommands.Count == 1);

        rig.Trigger(ReadPointTriggerType.BarcodeRead);
        await Task.Delay(500);
        // The second trigger is held back while the first read is pending.
        Assert.Single(device.ReceivedCommands);

        // The pending read's no-read is not reported; the deferred trigger reads the code.
        device.AnswersTriggers = true;
        // Answers the pending read by hand with a no-read. The peripheral then sends the held
        // trigger, and the device now answers it with the code.
        await device.SendResult("NOREAD,NOREAD");
        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.BarcodeRead) != null);
        Assert.Equal(2, device.ReceivedCommands.Count);
        Assert.Null(rig.Seen(ReadPointActionType.NoBarcodeRead));
    }

    [Theory]
    [InlineData("I25", BarcodeType.Interleaved2Of5)]
    [InlineData("QRCODE", BarcodeType.QrCode)]
    [InlineData("qrcode", BarcodeType.Undefined)]
    public async Task ResultTypeNamesMapToBarcodeTypes(string typeName, BarcodeType expected)
    {
        // Type names map by exact case: "QRCODE" maps to QrCode while "qrcode" maps to Undefined.
        device.Barcode = $"12345670,{typeName}";

        rig.Trigger(ReadPointTriggerType.BarcodeRead);

        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.BarcodeRead) != null);
        Assert.Equal(expected, rig.Seen(ReadPointActionType.BarcodeRead)!.Barcode.Type);
    }

    [Fact]
    public async Task ReconnectAfterCommandPortLossKeepsOneResultConnection()
    {
        device.DropCommandConnections();

        // Dropping the command link closes the result connection too, before the reconnect opens
        // both again.
        await PeripheralRig.WaitFor(() => device.ResultConnectionCount == 0 && device.CommandConnectionCount == 0);
        await PeripheralRig.WaitFor(() => device.CommandConnectionCount == 1, 10000);
        await rig.WaitConnected();
        rig.Trigger(ReadPointTriggerType.BarcodeRead);

        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.BarcodeRead) != null);
        // There is one result connection after the reconnect, so the single read gives exactly one
        // BarcodeRead.
        Assert.Equal(1, device.ResultConnectionCount);
        Assert.Single(rig.All(ReadPointActionType.BarcodeRead));
    }
}
