using Devices.Llrp;
using Harmony.Tests.Shared;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation;
using HarmonyReaderCommon.Peripherals.Jadak;

namespace Harmony.Tests.Llrp;

/// <summary>
/// A Jadak reader from the settings (SettingsConnectionManager → PeripheralManager →
/// JadakPeripheralService) against the LLRP reader stand-in on 127.0.0.1.
/// </summary>
[Collection("Network")]
public sealed class JadakReaderTests : IAsyncLifetime
{
    /// <summary>
    /// The port is fixed, so parallel runs would clash. The Network collection keeps the tests in
    /// it from running in parallel.
    /// </summary>
    private const int LlrpPort = 19084;
    /// <summary>
    /// These trigger ids let each access result be matched to the trigger that caused it.
    /// </summary>
    private const string ReadId = "65a1b2c3d4e5f60718293a03";
    private const string WriteId = "65a1b2c3d4e5f60718293a04";
    private readonly LlrpReaderStandIn reader = new(LlrpPort);
    private PeripheralRig? rig;
    /// <summary>
    /// Assigned in InitializeAsync once connected, so every test can use it without a null check.
    /// </summary>
    private JadakPeripheralService jadak = null!;

    /// <summary>Network readers are only created in the app.</summary>
    public async Task InitializeAsync()
    {
        // Antenna 1 has its own 20 dBm and antenna 3 none, so the ROSpec shows both a mapped power
        // and the fallback.
        rig = new PeripheralRig(new SettingsRoot
        {
            Peripherals = [new SettingsPeripheral { PeripheralType = PeripheralType.Jadak, IpAddress = "127.0.0.1", Port = LlrpPort }],
            Rfid = new SettingsRfid
            {
                Mode = Mode.Triggered, Session = Session.Session2,
                Antennae = [new SettingsRfidAntenna { AntennaId = 1, Enabled = true, OutputPower = 20m }, new SettingsRfidAntenna { AntennaId = 3, Enabled = true }],
            },
            GpioBehaviour = new SettingsGpioBehaviour { GpiChangeActionEnabled = true },
        }, app: true);
        await rig.WaitConnected(5000);
        jadak = (JadakPeripheralService)rig.Peripheral!;
        // The settings are applied after the connection: DELETE, ADD, ENABLE ROSpec.
        await WaitFor(() => reader.Received.Any(m => m.Type == 24));
    }

    public async Task DisposeAsync()
    {
        if (rig != null) await rig.DisposeAsync();
        await reader.DisposeAsync();
    }

    private static Task WaitFor(Func<bool> condition) => PeripheralRig.WaitFor(condition);

    /// <summary>
    /// Returns every recorded action of the type in arrival order, unlike PeripheralRig.Seen, which
    /// keeps only the last.
    /// </summary>
    private IEnumerable<ReadPointAction> Seen(ReadPointActionType type) => rig.All(type);

    /// <summary>
    /// Expands each byte into eight bits, most significant first. For example, 0xA0 gives true,
    /// false, true and then five false bits.
    /// </summary>
    private static LlrpListBool Bits(byte[] bytes) =>
        new(bytes.SelectMany(b => Enumerable.Range(0, 8).Select(i => (b & (0x80 >> i)) != 0)));

    [Fact]
    public void ConnectsWithCapabilitiesAndSendsTheRoSpecFromTheSettings()
    {
        Assert.Equal(4, jadak.RfidCapabilities.AntennaCount);
        Assert.Equal(10m, jadak.RfidCapabilities.MinimumOutputPowerInDbm);
        Assert.Equal(30m, jadak.RfidCapabilities.MaximumOutputPowerInDbm);
        Assert.Equal(4, jadak.GpioCapabilities.GpiCount);
        // GET_READER_CAPABILITIES, SET_READER_CONFIG, DELETE_ACCESSSPEC 0, DELETE_ROSPEC 0.
        Assert.Equal([1, 3, 41, 21], reader.Received.Select(m => (int)m.Type).Take(4));

        // Type 20 is ADD_ROSPEC. Bytes 2 and 3 hold the big-endian length of the ROSpec parameter,
        // which must equal the whole body, and decoding starts after the four-byte type and length
        // header.
        var addRoSpec = reader.Received.First(m => m.Type == 20).Body;
        Assert.Equal(addRoSpec.Length, (addRoSpec[2] << 8) | addRoSpec[3]);
        var roSpec = new RoSpecParameter(Bits(addRoSpec[4..]));
        // The ROSpec must hold exactly one spec, and it must be an AISpec.
        var aiSpec = Assert.IsType<AiSpecParameter>(Assert.Single(roSpec.ListOfSpecs));
        Assert.Equal(1u, roSpec.RoSpecId);
        // Only the two antennas enabled in the settings are listed.
        Assert.Equal([1, 3], aiSpec.AntennaIds);
        var antennas = Assert.Single(aiSpec.InventoryParameterSpecs).AntennaConfiguration;
        // 20 dBm is power index 11 of the stand-in's 10.00..30.00 dBm table; antenna 3 gets the highest.
        Assert.Equal([11, 21], antennas.Select(a => (int)a.RfTransmitterSettings.TransmitPower));
        var inventory = Assert.IsType<C1G2InventoryCommandParameter>(antennas[0].AirProtocolInventoryCommandSettings[0]);
        // Session is compared as text: the settings' Session2 arrives as 2.
        Assert.Equal("2", inventory.C1G2SingulationControl.Session.ToString());
    }

    [Fact]
    public async Task StartReadingGivesArriveActionsAndStopEndsIt()
    {
        rig.Backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.RfidStartReading, StoredIdAsString = "65a1b2c3d4e5f60718293a01" });

        await WaitFor(() => Seen(ReadPointActionType.RfidArrive).SelectMany(a => a.Rfid.Epcs).Distinct().Count() == reader.Tags.Count);
        // Both sides are sorted, so report order does not matter.
        Assert.Equal(reader.Tags.Order(), Seen(ReadPointActionType.RfidArrive).SelectMany(a => a.Rfid.Epcs).Select(e => e.Hexadecimal).Distinct().Order());
        Assert.True(jadak.RfidEnabled);

        rig.Backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.RfidStopReading, StoredIdAsString = "65a1b2c3d4e5f60718293a02" });

        await WaitFor(() => Seen(ReadPointActionType.RfidEnabledChange).Any(a => a.RfidEnabled.Enabled == false));
        // The reader's ROSpec must be stopped too, not only the reported state.
        Assert.False(reader.RoSpecRunning);
    }

    [Fact]
    public async Task AccessReadAndWriteGiveAccessResults()
    {
        // Both operations target Tags[0], and after the write that entry holds the new EPC.
        var target = new Epc(reader.Tags[0]);
        rig.Backend.PushTrigger(new ReadPointTrigger
        {
            Type = ReadPointTriggerType.RfidAccess, StoredIdAsString = ReadId,
            RfidAccess = new RfidAccessParameters { TargetEpc = target, Read = new RfidReadParameters { MemoryBank = MemoryBank.Tid, WordCount = 2 } },
        });
        // The read result is awaited before the write trigger is pushed, so the two accesses run
        // one after the other.
        await WaitFor(() => Seen(ReadPointActionType.RfidAccessResult).Any(a => a.TriggerId == ReadId));

        rig.Backend.PushTrigger(new ReadPointTrigger
        {
            Type = ReadPointTriggerType.RfidAccess, StoredIdAsString = WriteId,
            RfidAccess = new RfidAccessParameters { TargetEpc = target, Write = new RfidWriteParameters { Epc = new Epc("E28011606000020000000099") } },
        });
        await WaitFor(() => Seen(ReadPointActionType.RfidAccessResult).Any(a => a.TriggerId == WriteId));

        var read = Seen(ReadPointActionType.RfidAccessResult).Single(a => a.TriggerId == ReadId).RfidAccessResult;
        var write = Seen(ReadPointActionType.RfidAccessResult).Single(a => a.TriggerId == WriteId).RfidAccessResult;
        // The read reports the EPC it accessed, which is still the original one.
        Assert.Equal((RfidAccessOperationType.Read, RfidAccessResultType.Success, target), (read.Operation, read.Result, read.AccessedEpc));
        Assert.Equal((RfidAccessOperationType.Write, RfidAccessResultType.Success), (write.Operation, write.Result));
        Assert.Equal("E28011606000020000000099", reader.Tags[0]);
        // The ROSpec started only for the access is stopped again.
        await WaitFor(() => !reader.RoSpecRunning);
        // No arrive is reported, because the inventory ran only for the accesses.
        Assert.Empty(Seen(ReadPointActionType.RfidArrive));
    }

    [Fact]
    public async Task AccessWithoutAnLlrpOpSpecFails_AndLeavesNoInventoryRunning()
    {
        rig.Backend.PushTrigger(new ReadPointTrigger
        {
            Type = ReadPointTriggerType.RfidAccess, StoredIdAsString = ReadId,
            RfidAccess = new RfidAccessParameters { TargetEpc = new Epc(reader.Tags[0]), Authenticate = new RfidAuthenticateParameters { Message = "0000" } },
        });
        await WaitFor(() => Seen(ReadPointActionType.RfidAccessResult).Any(a => a.TriggerId == ReadId));

        // Authenticate has no LLRP OpSpec here, so exactly one result arrives, carrying a
        // non-specific reader error.
        Assert.Equal(RfidAccessResultType.ReaderNonSpecificError, Seen(ReadPointActionType.RfidAccessResult).Single().RfidAccessResult.Result);
        // A failed access must not leave the ROSpec running either.
        Assert.False(reader.RoSpecRunning);
    }

    [Fact]
    public async Task AccessWhileNotReading_ReportsNoReadingOffChange()
    {
        rig.Backend.PushTrigger(new ReadPointTrigger
        {
            Type = ReadPointTriggerType.RfidAccess, StoredIdAsString = ReadId,
            RfidAccess = new RfidAccessParameters { TargetEpc = new Epc(reader.Tags[0]), Read = new RfidReadParameters { MemoryBank = MemoryBank.Tid, WordCount = 2 } },
        });
        await WaitFor(() => Seen(ReadPointActionType.RfidAccessResult).Any(a => a.TriggerId == ReadId));

        // Reading was off before the access, so the inventory the access runs causes no
        // enabled-state change.
        Assert.Empty(Seen(ReadPointActionType.RfidEnabledChange));
    }

    [Fact]
    public async Task GpoGpiAndAntennaEventsTravelBothWays()
    {
        rig.Backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.GpoChange, Gpo = [new GpioState(2, true)] });
        await WaitFor(() => reader.GpoStates.TryGetValue(2, out var level) && level);

        // GpiChangeActionEnabled in the settings is what turns this event into a GpiChange action.
        await reader.SendGpiEvent(3, true);
        await WaitFor(() => Seen(ReadPointActionType.GpiChange).Any());
        var gpiChange = Assert.Single(Seen(ReadPointActionType.GpiChange).Single().Gpi);
        Assert.Equal((3, true), (gpiChange.PortNumber, gpiChange.Level));
        // A separate query of the current GPI state must show the same level.
        Assert.Contains(await jadak.GetCurrentGpiStateList(), s => s.PortNumber == 3 && s.Level);

        // A change is reported for an antenna the manager has listed at the connection: wait for that list first.
        await WaitFor(() => rig.Metrics.RfidMetrics?.AntennaConnectionStatuses?.Any(a => a.Id == 4) == true);
        await reader.SendAntennaEvent(4, false);
        await WaitFor(() => Seen(ReadPointActionType.RfidAntennaConnectionChanged).Any());
        var antennaChange = Seen(ReadPointActionType.RfidAntennaConnectionChanged).Single();
        // The change reports port 4 going to not connected.
        Assert.Equal((4, false), (antennaChange.RfidAntennaConnectionChangedPort, antennaChange.RfidAntennaConnectionChangedNewState));
    }
}
