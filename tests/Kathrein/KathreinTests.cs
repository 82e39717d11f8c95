/*
 * Drives the Kathrein peripheral end to end. Most tests build settings for a KathreinDevice on
 * loopback, start a PeripheralRig from them and wait for the connection, then check what the
 * device recorded or what the rig's metrics and actions show. xUnit gives each test its own
 * instance, so each test gets a fresh device. The device is disposed after the rig, so the manager
 * stops before the device goes away. The last three tests skip the rig and run frame serialisation
 * and KathreinMessage.ParseFromChannel directly on byte channels.
 */
using System.Threading.Channels;
using Devices.Kathrein;
using Harmony.Tests.Shared;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Models;
using HarmonyReaderCommon.Peripherals.Kathrein.Messages;
using HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;
using HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

namespace Harmony.Tests.Kathrein;

/// <summary>
/// KathreinPeripheralService from settings through SettingsConnectionManager and PeripheralManager
/// against the KBRP stand-in on 127.0.0.1. In "Network" because HardwareInformation is shared.
/// </summary>
[Collection("Network")]
public sealed class KathreinTests : IAsyncLifetime
{
    /// <summary>
    /// The assertions read the device's recorded state: antenna power, enabled antennas, Q,
    /// session, target, the reading flag and the NTP server.
    /// </summary>
    private readonly KathreinDevice device = new();
    /// <summary>
    /// Set only by Start, so the parser tests leave it null and DisposeAsync checks it.
    /// </summary>
    private PeripheralRig? rig;

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        // The rig goes first, so the peripheral manager is stopped before the device it is
        // connected to.
        if (rig != null) await rig.DisposeAsync();
        await device.DisposeAsync();
    }

    /// <summary>
    /// Overrides the RFID block of PeripheralRig.For's settings. WaitConnected fails the test
    /// through its assertion if no connection is reached within 5000 ms.
    /// </summary>
    private async Task<PeripheralRig> Start(SettingsRfid rfid)
    {
        var settings = PeripheralRig.For(PeripheralType.Kathrein, "127.0.0.1", device.Port);
        settings.Rfid = rfid;
        rig = new PeripheralRig(settings);
        await rig.WaitConnected(5000);
        return rig;
    }

    /// <summary>
    /// The reader-wide power is 33 dBm. Antenna 1 overrides it with 20 dBm and antenna 3 has no
    /// power of its own, which is the mix the power test checks.
    /// </summary>
    private static SettingsRfid Rfid(Session session = Session.Session2, Target target = Target.B) => new()
    {
        Mode = Mode.Triggered,
        Session = session,
        Target = target,
        OutputPower = 33,
        Antennae = [new SettingsRfidAntenna { AntennaId = 1, Enabled = true, OutputPower = 20 }, new SettingsRfidAntenna { AntennaId = 3, Enabled = true }],
    };

    [Fact]
    public async Task ConnectReadsIdentityPowerLimitsAndAntennaStatus()
    {
        var rig = await Start(Rfid());

        // The connection sequence sets the device's extended result mask to the full mask.
        Assert.Equal((int)ExtendedResultMaskEnum.MaskAll, device.ExtendedResultMask);
        // The identity replies end up in the static HardwareInformation, which is why this class
        // runs in the shared collection.
        Assert.Equal(("Kathrein", "RRU4500", "12345", "00:17:9E:00:00:01"),
            (HardwareInformation.Brand, HardwareInformation.Model, HardwareInformation.Serial, HardwareInformation.MacAddress));
        var capabilities = ((IPeripheralRfidInterface)rig.Peripheral!).RfidCapabilities;
        // The 30 dBm maximum here is the limit the power tests expect settings to be clamped to.
        Assert.Equal((6.0m, 30.0m), (capabilities.MinimumOutputPowerInDbm, capabilities.MaximumOutputPowerInDbm));
        // Antenna status reaches metrics asynchronously after the connection, so it is polled
        // rather than asserted at once.
        await PeripheralRig.WaitFor(() => rig.Metrics.RfidMetrics?.AntennaConnectionStatuses != null);
        Assert.Equal([true, false, true, false], rig.Metrics.RfidMetrics.AntennaConnectionStatuses.Select(a => a.Connected));
    }

    [Fact]
    public async Task SettingsSetPowerPerAntennaQSessionAndTarget()
    {
        await Start(Rfid());

        // Antenna 1 has its own power, antenna 3 takes the reader's 33 dBm clamped to the 30 dBm
        // maximum, and the antennas not listed stay off.
        await PeripheralRig.WaitFor(() => device.EnabledAntennas.Count == 2 && device.Target != null);
        // PortPower is sorted by key because the dictionary gives no order.
        Assert.Equal([(1, 20m), (2, 0m), (3, 30m), (4, 0m)], device.PortPower.OrderBy(p => p.Key).Select(p => (p.Key, p.Value)));
        Assert.Equal([1, 3], device.EnabledAntennas.Keys.Order());
        // Initial Q is 0, Session2 is sent as 2 and Target.B as 1.
        Assert.Equal((0, 2, 1), (device.InitialQ, device.Session, device.Target));
    }

    [Fact]
    public async Task SettingsWithoutAntennaeEnableEveryPortAtTheClampedReaderPower()
    {
        var rfid = Rfid();
        // A null antenna list, rather than an empty one, is the case that enables every port.
        rfid.Antennae = null;
        await Start(rfid);

        // Four enabled ports and a set target mark that the settings pass has finished.
        await PeripheralRig.WaitFor(() => device.EnabledAntennas.Count == 4 && device.Target != null);
        // Each port gets the reader's 33 dBm clamped to the 30 dBm maximum.
        Assert.Equal([30m, 30m, 30m, 30m], device.PortPower.OrderBy(p => p.Key).Select(p => p.Value));
    }

    [Fact]
    public async Task UnsupportedSessionAndTargetFallBackToSession1AndA()
    {
        await Start(Rfid(Session.Session0, Target.TagFocus));

        await PeripheralRig.WaitFor(() => device.Target != null);
        // Session0 and TagFocus are not passed through: the device ends up on session 1 and target
        // A, sent as 0.
        Assert.Equal((1, 0), (device.Session, device.Target));
    }

    [Fact]
    public async Task StartAndStopGiveArriveFromAsynchronousReports()
    {
        var rig = await Start(Rfid());
        // Waiting for the two enabled antennas makes sure the settings are applied before reading
        // starts.
        await PeripheralRig.WaitFor(() => device.EnabledAntennas.Count == 2);

        rig.Backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.RfidStartReading });
        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.RfidArrive) != null);
        Assert.Equal(new Epc(device.Epc), rig.Seen(ReadPointActionType.RfidArrive)!.Rfid.Epcs!.Single());
        Assert.True(device.Reading);

        rig.Backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.RfidStopReading });
        // The stop is confirmed by an RfidEnabledChange with Enabled false, and after it the
        // device's reading flag must be off.
        await PeripheralRig.WaitFor(() => rig.Seen(ReadPointActionType.RfidEnabledChange)?.RfidEnabled.Enabled == false);
        Assert.False(device.Reading);
    }

    [Theory]
    [InlineData("", null)]
    [InlineData("ntp.example.org", "ntp.example.org")]
    public async Task NtpCheckReportsTheServerAndSetsOneWhenNoneIsSet(string onDevice, string? expected)
    {
        // An empty server on the device counts as none set, so the check writes the default
        // DeviceOptions.NtpServer, and metrics must report it. A server that is already set is
        // kept and reported as it is.
        expected ??= DeviceOptions.NtpServer;
        device.NtpServer = onDevice;
        var rig = await Start(Rfid());

        // Called directly, so the result is checked right after this single run.
        await ((IPeripheralNtpInterface)rig.Peripheral!).NtpSynchronisedCheck();

        Assert.Equal([expected], rig.Metrics.NtpServers);
        Assert.Equal(expected, device.NtpServer);
    }

    [Fact]
    public void CommandFrameIsIdAndDataLittleEndianBetween5A50LengthAndA5()
    {
        // Per the test name, the frame is 5A 50, a little-endian length, then the id and data,
        // then A5.
        Assert.Equal([0x5A, 0x50, 0x05, 0, 0, 0, 0x06, 0x00, 0x02, 0xCD, 0x00, 0xA5],
            new KathreinCommandSetPortPower(2, 20.5m).Serialize());
    }

    [Fact]
    public async Task ParserSkipsPingsAndStrayBytesAndReadsTheReply()
    {
        // The bytes before the 5A 50 frame are the ping and stray bytes the parser has to step
        // over.
        var reply = await Parse([0x00, 0x5A, 0x5F, 0xA5, 0x5A, 0x50, 7, 0, 0, 0, 0x46, 0x80, 0, 0x39, 0x30, 0, 0, 0xA5]);

        // Assert.IsType checks the reply type as well as giving access to the serial.
        Assert.Equal(12345u, Assert.IsType<KathreinResponseGetDeviceSerialNumber>(reply).DeviceSerialNumber);
    }

    [Theory]
    [InlineData(new byte[] { 0x5A, 0x50, 3, 0, 0, 0, 0x19, 0x80, 0, 0x00 })] // wrong end byte
    [InlineData(new byte[] { 0x5A, 0x51, 0xA5 })] // unknown frame type
    [InlineData(new byte[] { 0x5A, 0x50, 3, 0, 0, 0, 0x99, 0x80, 0, 0xA5 })] // unknown reply id
    [InlineData(new byte[] { 0x5A, 0x50, 3, 0, 0, 0, 0x46, 0x80, 0x80, 0xA5 })] // error flag, no serial
    [InlineData(new byte[] { 0x5A, 0x50, 9, 0, 0, 0, 0x46 })] // cut off: dropped after 100 ms
    public async Task ParserReturnsNullForBadFrames(byte[] frame)
    {
        // Each malformed case must yield null rather than throw.
        Assert.Null(await Parse(frame));
    }

    /// <summary>
    /// All bytes are preloaded into an unbounded channel, so TryWrite cannot fail. The writer is
    /// never completed, so a cut-off frame can only end through the parser's own timeout, and the
    /// 2000 ms token bounds the whole parse.
    /// </summary>
    private static async Task<KathreinMessage?> Parse(byte[] bytes)
    {
        var channel = Channel.CreateUnbounded<byte>();
        foreach (var b in bytes) channel.Writer.TryWrite(b);
        return await KathreinMessage.ParseFromChannel(channel.Reader, new CancellationTokenSource(2000).Token);
    }
}
