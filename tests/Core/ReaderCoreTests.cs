using System.Collections.Concurrent;
using Devices;
using Harmony.Tests.Shared;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Metrics;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyCommon.Constants;
using HarmonyCommon.Enums;
using HarmonyReaderCommon;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using HarmonyReaderCommon.Models;
using HarmonyReaderCommon.Settings;
using Microsoft.Extensions.Options;
using Serilog.Core;
using Serilog.Events;

namespace Harmony.Tests.Core;

/// <summary>
/// The reader core as the program joins it: settings, trigger/action processors, metrics,
/// observation filter, GPI processor, backend stand-in and the peripheral manager with the
/// Keyence BL stand-in on 127.0.0.1 or the test RFID reader below.
/// </summary>
[Collection("Network")]
public sealed class ReaderCoreTests : IAsyncLifetime
{
    private const int KeyencePort = 19004;
    private readonly PeripheralRig rig = new();
    /// <summary>
    /// Created only by the tests that need the device. A test that disposes it sets the field to
    /// null, so DisposeAsync does not dispose it again.
    /// </summary>
    private KeyenceBlDevice? keyence;

    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>
    /// The rig is disposed first, so the peripheral disconnects while its device is still
    /// listening.
    /// </summary>
    public async Task DisposeAsync()
    {
        await rig.DisposeAsync();
        if (keyence != null) await keyence.DisposeAsync();
    }

    private static SettingsRoot KeyenceSettings() => new()
    {
        Peripherals = [new SettingsPeripheral { PeripheralType = PeripheralType.KeyenceBl, IpAddress = "127.0.0.1", Port = KeyencePort }],
    };

    private static Task WaitFor(Func<bool> condition, int timeoutMs = 5000) => PeripheralRig.WaitFor(condition, timeoutMs);

    /// <summary>Settings with a Keyence peripheral → SettingsConnectionManager → PeripheralManager → connected.</summary>
    private async Task StartWithKeyence()
    {
        // The device listens before the rig starts, so it is already there when the settings ask
        // for the connection.
        keyence = new KeyenceBlDevice(KeyencePort);
        rig.Start(KeyenceSettings());
        await rig.WaitConnected(5000);
    }

    [Fact]
    public async Task KeyenceFromSettingsConnectsAndReadsBarcode()
    {
        await StartWithKeyence();
        // The first eight commands are the set-up the peripheral sends after connecting, checked
        // in order. Take ignores any later commands.
        Assert.Equal(["SSET", "DFLT", "WP171", "RP17", "WPE01", "RPE0", "SAVE", "SEND"], keyence!.ReceivedCommands.Take(8));

        rig.Backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.BarcodeRead });

        await WaitFor(() => rig.Seen(ReadPointActionType.BarcodeRead) != null);
        var barcode = rig.Seen(ReadPointActionType.BarcodeRead)!.Barcode;
        Assert.Equal("4901234567894", barcode.Value);
        Assert.Equal(BarcodeType.Ean13, barcode.Type);
    }

    [Fact]
    public async Task KeyenceWithoutCodeInViewGivesNoBarcodeRead()
    {
        await StartWithKeyence();
        // With no data the device has no code in view, so the read must end as NoBarcodeRead. The
        // wait below is raised to 8 s for that outcome.
        keyence!.BarcodeData = null;

        rig.Backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.BarcodeRead });

        await WaitFor(() => rig.Seen(ReadPointActionType.NoBarcodeRead) != null, 8000);
        Assert.Null(rig.Seen(ReadPointActionType.BarcodeRead));
        // The peripheral must have sent LOFF to the device during this test.
        Assert.Contains("LOFF", keyence.ReceivedCommands);
    }

    [Fact]
    public async Task ALostConnectionIsNoticedAfterADisconnectAndReconnect()
    {
        await StartWithKeyence();
        // Captured now, so the same instance is watched after the reconnect and after the device
        // goes away.
        var peripheral = rig.Peripheral!;
        await peripheral.Disconnect();
        // Nothing in the test reconnects, so the peripheral must come back on its own within 10 s.
        await rig.WaitConnected(10000);

        // With the device gone, the state must leave Connected even after an earlier disconnect
        // and reconnect.
        await keyence!.DisposeAsync();
        keyence = null;
        await WaitFor(() => peripheral.ConnectionState != ConnectionStateEnum.Connected);
    }

    [Fact]
    public async Task RemovingThePeripheralFromSettingsDetachesIt()
    {
        await StartWithKeyence();
        Assert.Equal(1, keyence!.ConnectionCount);

        // New settings with an empty peripheral list, pushed as the backend would push them. The
        // manager must close the connection and drop the group.
        rig.Backend.PushSettings(new SettingsRoot { Peripherals = [] });

        await WaitFor(() => keyence.ConnectionCount == 0 && rig.Manager.PeripheralGroups!.Count == 0);
    }

    [Fact]
    public void ProcessorsReachEveryListenerEvenAfterOneThrows()
    {
        var triggerCount = 0;
        var actionCount = 0;
        // Each processor gets a throwing listener first and a counting one after it, so the counts
        // show that one listener's exception does not stop those after it.
        rig.TriggerProcessor.OnTrigger += _ => throw new InvalidOperationException();
        rig.TriggerProcessor.OnTrigger += _ => triggerCount++;
        rig.ActionProcessor.OnAction += _ => throw new InvalidOperationException();
        rig.ActionProcessor.OnAction += _ => actionCount++;

        rig.TriggerProcessor.Trigger(new ReadPointTrigger { Type = ReadPointTriggerType.RfidClear });
        rig.ActionProcessor.WriteAction(new ReadPointAction { Type = ReadPointActionType.External });

        // The rig's own recording listener still sees exactly one trigger and one action.
        Assert.Single(rig.Triggers);
        Assert.Equal(1, triggerCount);
        Assert.Single(rig.Actions);
        Assert.Equal(1, actionCount);
    }

    [Fact]
    public void GpiProcessorTurnsGpiChangeIntoStartAndStopTriggersPerSettings()
    {
        // Port 1 high starts reading and port 2 high stops it.
        rig.Settings.Settings = new SettingsRoot
        {
            GpioBehaviour = new SettingsGpioBehaviour
            {
                GpiStartReadingBehaviour = new SettingsGpio { PortNumber = 1, Level = true },
                GpiStopReadingBehaviour = new SettingsGpio { PortNumber = 2, Level = true },
            },
        };
        // Feeds a GPI change into the action processor in the form a reader's report takes.
        void Gpi(int port, bool level) => rig.ActionProcessor.WriteAction(new ReadPointAction
            { Type = ReadPointActionType.GpiChange, Gpi = [new GpioState(port, level)] });

        // Trace: port 1 high gives a start and port 2 high gives a stop. Port 1 low matches
        // neither setting and gives nothing. Port 1 high, once the reader is directly controlled
        // by GPI, gives nothing either, so exactly two triggers result.
        Gpi(1, true);
        Gpi(2, true);
        Gpi(1, false);
        rig.Gpi.ReaderCanBeDirectlyControlledByGpi = true;
        Gpi(1, true);

        Assert.Equal([ReadPointTriggerType.RfidStartReading, ReadPointTriggerType.RfidStopReading],
            rig.Triggers.Select(t => t.Type));
    }

    [Fact]
    public async Task ObservationFilterGivesArriveLeaveAndSummary()
    {
        rig.Settings.Settings = new SettingsRoot
        {
            // The first filter pass can come a second late on a loaded machine: it must still be well before the leave.
            ObservationFilter = new SettingsObservationFilter { TimeToLeave = 3, ActionProcessingInterval = 0.1 },
        };
        var epc = new Epc("303400000000000000000001");
        // Taken before the observations, so the summary window below covers them.
        var start = DateTime.UtcNow;
        // Two reads of the same EPC, with RSSI -40 then -30. The single arrive asserted at the end
        // shows that the second read does not make the tag arrive again.
        rig.Filter.AddObservations([new ReadPointObservation { Epc = epc, Antenna = 1, Rssi = -40, Timestamp = DateTime.UtcNow }]);
        rig.Filter.AddObservations([new ReadPointObservation { Epc = epc, Antenna = 1, Rssi = -30, Timestamp = DateTime.UtcNow }]);

        await WaitFor(() => rig.Seen(ReadPointActionType.RfidArrive) != null);
        Assert.Equal([epc], rig.Seen(ReadPointActionType.RfidArrive)!.Rfid.Epcs);
        // TimeToLeave is 3 s, so no leave may come while the tag has just been seen.
        Assert.Null(rig.Seen(ReadPointActionType.RfidLeave));

        // The summary is looked up without waiting, so CreateRfidSummary must write its action
        // before it returns.
        rig.Filter.CreateRfidSummary(start, DateTime.UtcNow, "trigger-1");
        var summary = rig.Seen(ReadPointActionType.RfidSummary)!;
        Assert.Equal("trigger-1", summary.TriggerId);
        Assert.Equal(epc, summary.Rfid.Primary!.Epc);

        // The leave needs 3 s without a read plus a filter pass, and the 8 s wait leaves margin
        // for both.
        await WaitFor(() => rig.Seen(ReadPointActionType.RfidLeave) != null, 8000);
        Assert.Equal([epc], rig.Seen(ReadPointActionType.RfidLeave)!.Rfid.Epcs);
        Assert.Single(rig.Actions, a => a.Type == ReadPointActionType.RfidArrive);
    }

    [Fact]
    public async Task StreamMetricsTriggerWritesMetricsToTheBackend()
    {
        var received = new ConcurrentQueue<ReadPointMetrics>();
        // The handler is attached before the backend runs, so no metrics are missed. RunBackend is
        // left running without being awaited.
        rig.Backend.MetricsReceived += received.Enqueue;
        _ = rig.RunBackend();

        rig.Backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.StreamMetrics });

        await WaitFor(() => !received.IsEmpty, 3000);
        Assert.NotNull(received.First().Timestamp);
    }

    /// <summary>The test RFID reader from settings → FixedConnectionManager → PeripheralManager → connected.</summary>
    private async Task<OneTagRfidPeripheral> StartWithOneTag(SettingsRoot settingsRoot)
    {
        // The group carries only the peripheral's type and the manager creates the instance. That
        // is why the wait below reads PeripheralInstance with "?.".
        var group = new PeripheralGroup("rfid", "1", 100, PeripheralConnectionTypeEnum.Embedded)
            { Peripherals = [new Peripheral { PeripheralType = typeof(OneTagRfidPeripheral) }] };
        // A fixed connection manager replaces the one that reads peripherals from settings, so the
        // group is attached whatever the settings list.
        rig.Start(settingsRoot, connections: new FixedConnectionManager(group));
        await WaitFor(() => group.Peripherals[0].PeripheralInstance?.ConnectionState == ConnectionStateEnum.Connected);
        return (OneTagRfidPeripheral)group.Peripherals[0].PeripheralInstance;
    }

    private static SettingsRoot RfidSettings(Mode mode, Action<SettingsRoot>? set = null)
    {
        // The stored output power is 25, the value the override test expects the reader to get
        // back.
        var settingsRoot = new SettingsRoot { Rfid = new SettingsRfid { Mode = mode, OutputPower = 25 } };
        set?.Invoke(settingsRoot);
        return settingsRoot;
    }

    [Fact]
    public async Task AutomaticStopReadGivesRfidSummaryWithTheTriggerId()
    {
        var reader = await StartWithOneTag(RfidSettings(Mode.Triggered));

        const string triggerId = "65a1b2c3d4e5f60718293a4b";
        // AutomaticallyStop has the core stop reading by itself and write a summary tagged with
        // the trigger's stored id.
        void StartWithAutomaticStop() => rig.TriggerProcessor.Trigger(new ReadPointTrigger
        {
            Type = ReadPointTriggerType.RfidStartReading, StoredIdAsString = triggerId,
            Rfid = new RfidTriggerParameters { AutomaticallyStop = true },
        });
        StartWithAutomaticStop();

        await WaitFor(() => rig.Seen(ReadPointActionType.RfidSummary) != null);
        var summary = rig.Seen(ReadPointActionType.RfidSummary)!;
        Assert.Equal(triggerId, summary.TriggerId);
        Assert.Equal(OneTagRfidPeripheral.Tag, summary.Rfid.Primary!.Epc);
        // The enabled-change action carries the same trigger id as the summary.
        Assert.Equal(triggerId, rig.Actions.First(a => a.Type == ReadPointActionType.RfidEnabledChange).TriggerId);

        // A reader that reports the stop after its stop call returns still ends the 2 s wait, so it
        // is not stopped a second time by the wait's timeout.
        reader.ReportsStopLater = true;
        // Read before the second run, so exactly one more stop can be counted.
        var stops = reader.Stops;
        StartWithAutomaticStop();
        await WaitFor(() => rig.All(ReadPointActionType.RfidSummary).Count() == 2);
        // 2.5 s outlasts the 2 s wait, so a second stop caused by its timeout would land before
        // the count is checked.
        await Task.Delay(2500);
        Assert.Equal(stops + 1, reader.Stops);
    }

    [Fact]
    public void SettingsAreKeptInSettingsJsonAndSetTheLogLevel()
    {
        var levelSwitch = new LoggingLevelSwitch();
        // The store gets its own level switch, so the logging level from the settings can be
        // checked on it.
        var store = new SettingsService(Options.Create(new DeviceOptions { LevelSwitch = levelSwitch }));
        SettingsRoot? announced = null;
        store.OnNewSettings += s => announced = s;

        // This one assignment must announce the settings, set the level and write settings.json.
        // All three are checked right after it returns.
        store.Settings = new SettingsRoot { Logging = new SettingsLogging { BackendLogLevel = HarmonyLogLevel.Debug }, Peripherals = KeyenceSettings().Peripherals };

        Assert.Same(store.Settings, announced);
        Assert.Equal(LogEventLevel.Debug, levelSwitch.MinimumLevel);
        Assert.True(File.Exists(Path.Combine(HardwareInformation.LocationPath, "settings.json")));
        // A fresh store with no settings assigned reads the file back, so the Keyence peripheral
        // and its port must survive the write.
        var reread = new SettingsService(Options.Create(new DeviceOptions { LevelSwitch = new LoggingLevelSwitch() })).Settings;
        Assert.Equal((PeripheralType.KeyenceBl, KeyencePort), (reread.Peripherals[0].PeripheralType, reread.Peripherals[0].Port));
    }

    [Fact]
    public async Task ContinuousModeGetsTheCountrysRegulationAndStartsReading()
    {
        var reader = await StartWithOneTag(RfidSettings(Mode.Continuous, s => s.Rfid.RegulationAndFrequencies =
            new SettingsRfidRegulationAndFrequencies { CountryCode = CountriesISO3166.US }));

        // Continuous mode needs no start trigger: the arrive comes from reading that the core
        // starts by itself.
        await WaitFor(() => rig.Seen(ReadPointActionType.RfidArrive) != null);
        // The first supported regulation is ETSI; the US one is chosen instead.
        Assert.Equal(FrequencyRegulationEnum.FccSection15_247_B, reader.Applied.Last().Rfid.RegulationAndFrequencies.FrequencyRegulation);
    }

    [Fact]
    public async Task StartOverrideIsAppliedAndTheSettingsAreRestoredAtStop()
    {
        var reader = await StartWithOneTag(RfidSettings(Mode.Triggered));

        // The override power 15 comes with the start trigger only; the stored settings stay at 25.
        rig.Trigger(ReadPointTriggerType.RfidStartReading, t => t.Rfid = new RfidTriggerParameters { OutputPower = 15 });
        await WaitFor(() => reader.RfidEnabled);
        Assert.Equal(15, reader.Applied.Last().Rfid.OutputPower);

        rig.Trigger(ReadPointTriggerType.RfidStopReading);
        // After the stop the reader is given the stored 25 again, and the stored settings never
        // took the 15.
        await WaitFor(() => !reader.RfidEnabled && reader.Applied.Last().Rfid.OutputPower == 25);
        Assert.Equal(25, rig.Settings.Settings.Rfid.OutputPower);
    }

    [Fact]
    public async Task NewTagPlaysTheSoundOnTheReader()
    {
        // 800 Hz for 100 ms. The fake implements the sound interface, so the sound must be played
        // on it.
        var reader = await StartWithOneTag(RfidSettings(Mode.Triggered, s => s.ObservationFilter =
            new SettingsObservationFilter { PlaySoundOnNewEpcs = new SettingsPlaySoundOnNewEpcs { Frequency = 800, Duration = 100 } }));

        rig.Trigger(ReadPointTriggerType.RfidStartReading);

        await WaitFor(() => !reader.Sounds.IsEmpty);
        // The one tag seen gives exactly one sound, with the configured values.
        Assert.Equal((800u, 100u), (reader.Sounds.Single().FrequencyInHz, reader.Sounds.Single().DurationInMs));
    }

    [Fact]
    public async Task StreamObservationsTriggerSendsTheReadsToTheBackend()
    {
        var received = new ConcurrentQueue<ReadPointObservation>();
        // Subscribed before the reader starts, so the first reads are not missed.
        rig.Backend.ObservationsReceived += o => o.ForEach(received.Enqueue);
        await StartWithOneTag(RfidSettings(Mode.Triggered));

        // Streaming is switched on before reading starts, because the fake reports its only
        // observation at the start.
        rig.Trigger(ReadPointTriggerType.StreamObservations);
        rig.Trigger(ReadPointTriggerType.RfidStartReading);

        await WaitFor(() => !received.IsEmpty);
        Assert.Equal(OneTagRfidPeripheral.Tag, received.First().Epc);
    }

    [Fact]
    public async Task AutoTriggeredModeReadsWhileAStrongTagIsSeenThenSearchesAtLowPower()
    {
        // A tag timeout of 300 ms and a cycle period of 200 ms keep both phases well inside the
        // default 5 s waits.
        var reader = await StartWithOneTag(RfidSettings(Mode.AutoTriggered, s => s.Rfid.AutoTriggeredMode =
            new SettingsRfidAutoTriggeredMode { RfidTagTimeout = 300, RfidReadingCyclePeriod = 200 }));

        await WaitFor(() => rig.Seen(ReadPointActionType.RfidArrive) != null);
        Assert.True(rig.All(ReadPointActionType.RfidEnabledChange).First().RfidEnabled.Enabled);

        // The fake reports its tag only when reading starts, so after the 300 ms tag timeout
        // reading is switched off.
        await WaitFor(() => rig.Seen(ReadPointActionType.RfidEnabledChange)?.RfidEnabled.Enabled == false);
        // Searching then applies settings with output power 12, lower than the configured 25.
        await WaitFor(() => reader.Applied.Last().Rfid.OutputPower == 12);
    }

    [Fact]
    public async Task ShutdownDisconnectsThePeripheral()
    {
        keyence = new KeyenceBlDevice(KeyencePort);
        // A separate rig, started by its constructor from the Keyence settings; the field rig is
        // never started in this test.
        var program = new PeripheralRig(KeyenceSettings());
        await program.WaitConnected(5000);
        var peripheral = program.Peripheral!;

        await program.DisposeAsync();

        // The state is checked right after DisposeAsync returns, so disposal must finish the
        // disconnect itself.
        Assert.Equal(ConnectionStateEnum.Disconnected, peripheral.ConnectionState);
        await WaitFor(() => keyence.ConnectionCount == 0);
    }

    /// <summary>
    /// Always lists the same single group and never raises its events, so the set of attached
    /// groups never changes.
    /// </summary>
    private sealed class FixedConnectionManager(PeripheralGroup group) : IConnectionManager
    {
        public event Action<PeripheralGroup> OnDetached;
        public event Action<PeripheralGroup> OnAttached;
        public List<PeripheralGroup> ListPeripheralGroups() => [group];
    }

    /// <summary>An RFID reader without transport that sees one tag while reading.</summary>
    public sealed class OneTagRfidPeripheral(ITransport? transport) : GenericPeripheralService(transport), IPeripheralRfidInterface, IPeripheralSoundInterface
    {
        public static readonly Epc Tag = new("303400000000000000000002");
        /// <summary>
        /// Every ApplySettings call is kept in order, and tests read the last one as the settings
        /// now in force.
        /// </summary>
        public readonly ConcurrentQueue<SettingsRoot> Applied = new();
        public readonly ConcurrentQueue<SoundParameters> Sounds = new();
        /// <summary>
        /// ETSI comes before FCC, which the continuous-mode test needs in order to show that the
        /// country decides.
        /// </summary>
        public RfidCapabilities RfidCapabilities { get; } = new()
            { SupportedFrequencyRegulations = [FrequencyRegulationEnum.Etsi302208_865, FrequencyRegulationEnum.FccSection15_247_B] };
        public bool RfidEnabled { get; private set; }
        public event Action<DateTime, RfidEnabledParameters> OnRfidEnabledChanged;
        public event Action<AntennaConnectionStatus> OnAntennaConnectionStatusChange;
        public event Action<List<ReadPointObservation>> OnObservations;
        public event Action<DateTime, string, RfidAccessResultParameters> OnRfidAccessResult;
        public event Action<DateTime, RfidStartReadingResultParameters> OnCannotStartReadingBecauseCharging;

        /// <summary>
        /// Switches reading on, raises the enabled event, then reports one read of Tag, all before
        /// returning. Nothing more is reported until the next start.
        /// </summary>
        public Task RfidStartReading()
        {
            SetEnabled(true);
            OnObservations?.Invoke([new ReadPointObservation { Epc = Tag, Antenna = 1, Rssi = -30, Timestamp = DateTime.UtcNow }]);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Incremented with Interlocked, so each stop is counted once whichever thread calls it.
        /// </summary>
        public int Stops;
        public bool ReportsStopLater;

        /// <summary>
        /// With ReportsStopLater set, the disabled event comes about 100 ms after the call has
        /// returned, on another task.
        /// </summary>
        public Task RfidStopReading()
        {
            Interlocked.Increment(ref Stops);
            if (ReportsStopLater)
                _ = Task.Delay(100).ContinueWith(_ => SetEnabled(false));
            else
                SetEnabled(false);
            return Task.CompletedTask;
        }

        public Task RfidAccess(string triggerId, RfidAccessParameters rfidAccessParameters) => Task.CompletedTask;

        public override Task ApplySettings(SettingsRoot settings)
        {
            Applied.Enqueue(settings);
            return Task.CompletedTask;
        }

        public Task SoundPlay(SoundParameters soundParameters)
        {
            Sounds.Enqueue(soundParameters);
            return Task.CompletedTask;
        }

        private void SetEnabled(bool enabled)
        {
            RfidEnabled = enabled;
            // The event carries the UTC time and the new state. RfidEnabled is set first, so a
            // listener reading it sees the new value.
            OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters { Enabled = enabled });
        }
    }
}
