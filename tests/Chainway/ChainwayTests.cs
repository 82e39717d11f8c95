/*
 * Drives a Chainway peripheral service end to end: each connection test builds settings for a
 * device listening on loopback, lets PeripheralRig connect through them, and then checks what the
 * device recorded or which read point actions the rig saw. The other tests bypass the service and
 * either feed raw bytes to ChainwayAnswerMessage.ParseFromChannel or serialize a command, which
 * pins the frame format. The rig is created only by Start and is torn down before the device, so
 * parse-only tests never open a connection.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;
using Devices.Chainway;
using Harmony.Tests.Shared;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Peripherals.Chainway.Messages.Answer;
using HarmonyReaderCommon.Peripherals.Chainway.Messages.Command;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Harmony.Tests.Chainway;

/// <summary>
/// ChainwayPeripheralService from settings through SettingsConnectionManager and PeripheralManager
/// against the Chainway stand-in on 127.0.0.1, and the frame rules. In "Network" because
/// HardwareInformation is shared.
/// </summary>
[Collection("Network")]
public sealed class ChainwayTests : IAsyncLifetime
{
    private readonly ChainwayDevice device = new();
    /// <summary>
    /// Stays null in tests that only parse or serialize frames, which is why DisposeAsync checks
    /// it.
    /// </summary>
    private PeripheralRig? rig;

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        if (rig != null) await rig.DisposeAsync();
        await device.DisposeAsync();
    }

    /// <summary>
    /// Every connection test uses these RFID settings, so assertions such as the 33 dBm request
    /// coming back as 30 dBm depend on them. The rig is stored in the field before the wait, so
    /// DisposeAsync still tears it down if the connection times out.
    /// </summary>
    private async Task<PeripheralRig> Start()
    {
        var settings = PeripheralRig.For(PeripheralType.Chainway, "127.0.0.1", device.Port);
        settings.Rfid = new SettingsRfid { Mode = Mode.Triggered, OutputPower = 33, Session = Session.Session2, Target = Target.B, TagPopulationEstimate = 100 };
        rig = new PeripheralRig(settings);
        await rig.WaitConnected(5000);
        return rig;
    }

    [Fact]
    public async Task ConnectAppliesClampedPowerAndGen2SessionTargetAndQ()
    {
        await Start();

        // Assertions begin only once the device has recorded a Q, and then read whatever power,
        // session and target it holds at that moment.
        await PeripheralRig.WaitFor(() => device.Q != null);
        Assert.Equal(30m, device.PowerInDbm);
        Assert.Equal((2, 1, 7), (device.Session, device.Target, device.Q));
    }

    [Fact]
    public async Task RefusedPowerIsLogged()
    {
        var sink = new Sink();
        // Replaces the process-wide Serilog logger, so the warning the service writes during
        // connect lands in this sink.
        Log.Logger = new LoggerConfiguration().WriteTo.Sink(sink).CreateLogger();
        device.RefusePower = true;

        await Start();

        // Connection setup continues past the refusal: Q still arrives, while the power stays
        // unset on the device.
        await PeripheralRig.WaitFor(() => device.Q != null);
        Assert.Contains(sink.Events, e => e.Level == LogEventLevel.Warning && e.MessageTemplate.Text.Contains("refused the transmit power"));
        Assert.Null(device.PowerInDbm);
    }

    [Fact]
    public async Task StartAndStopGiveArriveFromTagAnswers()
    {
        var rig = await Start();
        await PeripheralRig.WaitFor(() => device.Q != null);

        // The trigger enters through the rig's backend rather than the service directly, so the
        // whole path from trigger to device command runs.
        rig.Backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.RfidStartReading });
        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.RfidArrive) != null);
        Assert.Equal(new Epc(device.Epc), rig.Seen(ReadPointActionType.RfidArrive)!.Rfid.Epcs!.Single());

        rig.Backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.RfidStopReading });
        // Stopping shows up as an RfidEnabledChange with Enabled false, and the device must also
        // have left reading mode.
        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.RfidEnabledChange)?.RfidEnabled.Enabled == false);
        Assert.False(device.Reading);
    }

    [Fact]
    public void CommandFrameCarriesWholeLengthAndXorOfLengthThroughData()
    {
        // The expected frame is compared byte for byte, so any change to framing, length or
        // checksum handling, or to how 25 dBm is encoded, fails this test.
        Assert.Equal([0xA5, 0x5A, 0x00, 0x0A, 0x10, 0x09, 0xC4, 0xD7, 0x0D, 0x0A],
            new ChainwaySetTransmitPowerCommandMessage(25m).Serialize());
    }

    /// <summary>
    /// The extra byte ahead of the frame, which the other frames here lack, must be skipped for
    /// this answer to parse at all.
    /// </summary>
    [Fact]
    public async Task TagAnswerTakesEpcLengthFromPc()
    {
        // PC 0x2000 = 4 words; RSSI FD D7 = -55.3 dBm; antenna 2.
        var tag = Assert.IsType<ChainwayStartContinuousTagInventoryAnswerMessage>(await Parse(
            [0xFF, 0xA5, 0x5A, 0x00, 0x15, 0x83, 0x20, 0x00, 1, 2, 3, 4, 5, 6, 7, 8, 0xFD, 0xD7, 0x02, 0x96, 0x0D, 0x0A]));

        Assert.Equal(("0102030405060708", -55.3m, 2), (tag.Epc, tag.Rssi, tag.Antenna));
    }

    /// <summary>
    /// Each frame differs from a valid one in a single respect, and the parser must return null for
    /// it instead of throwing.
    /// </summary>
    [Theory]
    [InlineData(new byte[] { 0xA5, 0x5A, 0x00, 0x09, 0x11, 0x01, 0x18, 0x0D, 0x0A })] // wrong XOR
    [InlineData(new byte[] { 0xA5, 0x5A, 0x00, 0x09, 0x11, 0x01, 0x19, 0x0D, 0x0D })] // wrong end
    [InlineData(new byte[] { 0xA5, 0x5A, 0x00, 0x09, 0x45, 0x01, 0x4D, 0x0D, 0x0A })] // unknown answer
    [InlineData(new byte[] { 0xA5, 0x5A, 0x00, 0x08, 0x11, 0x19, 0x0D, 0x0A })] // no status byte
    public async Task ParserReturnsNullForBadFrames(byte[] frame)
    {
        Assert.Null(await Parse(frame));
    }

    [Fact]
    public async Task StatusOtherThanOneIsFailure()
    {
        var answer = await Parse([0xA5, 0x5A, 0x00, 0x09, 0x8D, 0x02, 0x86, 0x0D, 0x0A]);

        Assert.False(Assert.IsType<ChainwayStopContinuousTagInventoryAnswerMessage>(answer).Success);
    }

    /// <summary>
    /// All bytes are written before parsing starts and the writer is never completed, so the
    /// two-second token bounds a parse that keeps waiting for more input.
    /// </summary>
    private static async Task<ChainwayAnswerMessage?> Parse(byte[] bytes)
    {
        var channel = Channel.CreateUnbounded<byte>();
        foreach (var b in bytes) channel.Writer.TryWrite(b);
        return await ChainwayAnswerMessage.ParseFromChannel(channel.Reader, new CancellationTokenSource(2000).Token);
    }

    /// <summary>
    /// Collects log events in a concurrent queue because the service may log from threads other
    /// than the test's.
    /// </summary>
    private sealed class Sink : ILogEventSink
    {
        public ConcurrentQueue<LogEvent> Events { get; } = new();
        public void Emit(LogEvent logEvent) => Events.Enqueue(logEvent);
    }
}
