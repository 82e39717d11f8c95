using System.Collections.Concurrent;
using Backend;
using Devices;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Metrics;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon;
using HarmonyReaderCommon.ActionProcessor;
using HarmonyReaderCommon.ConnectionManagers;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.GpiProcessor;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Metrics;
using HarmonyReaderCommon.Models;
using HarmonyReaderCommon.ObservationFilter;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using HarmonyReaderCommon.Settings;
using HarmonyReaderCommon.TriggerProcessor;
using Microsoft.Extensions.Options;
using Serilog.Core;

namespace Harmony.Tests.Core;

/// <summary>
/// The reader core as the program joins it: settings, trigger/action processors, metrics,
/// observation filter, GPI processor, backend stand-in and the peripheral manager with the
/// Keyence BL stand-in on 127.0.0.1.
/// </summary>
[Collection("Network")]
public sealed class ReaderCoreTests : IAsyncLifetime
{
    private const int KeyencePort = 19004;
    private readonly CancellationTokenSource run = new();
    private readonly TriggerProcessorService triggers = new();
    private readonly ActionProcessorService actions = new();
    private readonly ConcurrentQueue<ReadPointAction> actionsSeen = new();
    private readonly ConcurrentQueue<ReadPointTrigger> triggersSeen = new();
    private readonly SettingsService settings;
    private readonly StandInBackend backend;
    private readonly MetricsService metrics;
    private readonly ObservationFilterService filter;
    private readonly GpiProcessorService gpi;
    private PeripheralManager? manager;
    private KeyenceBlDevice? keyence;

    public ReaderCoreTests()
    {
        HardwareInformation.LocationPath = Directory.CreateTempSubdirectory("core-tests").FullName;
        settings = new SettingsService(Options.Create(new DeviceOptions { LevelSwitch = new LoggingLevelSwitch() }));
        backend = new StandInBackend(settings, triggers, actions, TextWriter.Null);
        metrics = new MetricsService(backend, triggers);
        filter = new ObservationFilterService(backend, actions, triggers, metrics, settings);
        gpi = new GpiProcessorService(actions, triggers, settings);
        actions.OnAction += actionsSeen.Enqueue;
        triggers.OnTrigger += triggersSeen.Enqueue;
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        run.Cancel();
        if (manager != null) await manager.DisposeAsync();
        if (keyence != null) await keyence.DisposeAsync();
        metrics.Dispose();
        filter.Dispose();
        gpi.Dispose();
    }

    private static SettingsRoot KeyenceSettings() => new()
    {
        Peripherals = [new SettingsPeripheral { PeripheralType = PeripheralType.KeyenceBl, IpAddress = "127.0.0.1", Port = KeyencePort }],
    };

    private static async Task WaitFor(Func<bool> condition, int timeoutMs = 5000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < until, "condition not reached in time");
            await Task.Delay(20);
        }
    }

    private ReadPointAction? Seen(ReadPointActionType type) => actionsSeen.LastOrDefault(a => a.Type == type);

    /// <summary>Settings with a Keyence peripheral → SettingsConnectionManager → PeripheralManager → connected.</summary>
    private async Task StartWithKeyence()
    {
        keyence = new KeyenceBlDevice(KeyencePort);
        settings.Settings = KeyenceSettings();
        manager = new PeripheralManager(backend, settings, filter, metrics, actions, triggers,
            [new SettingsConnectionManager(settings)], gpi);
        _ = manager.Run(run.Token);
        _ = backend.Run(run.Token);
        await WaitFor(() => manager.PeripheralGroups?.SelectMany(g => g.Peripherals)
            .Any(p => p.PeripheralInstance?.ConnectionState == ConnectionStateEnum.Connected) == true);
    }

    [Fact]
    public async Task KeyenceFromSettingsConnectsAndReadsBarcode()
    {
        await StartWithKeyence();
        Assert.Equal(["SSET", "DFLT", "WP171", "RP17", "WPE01", "RPE0", "SAVE", "SEND"], keyence!.ReceivedCommands.Take(8));

        backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.BarcodeRead });

        await WaitFor(() => Seen(ReadPointActionType.BarcodeRead) != null);
        var barcode = Seen(ReadPointActionType.BarcodeRead)!.Barcode;
        Assert.Equal("4901234567894", barcode.Value);
        Assert.Equal(BarcodeType.Ean13, barcode.Type);
    }

    [Fact]
    public async Task KeyenceWithoutCodeInViewGivesNoBarcodeRead()
    {
        await StartWithKeyence();
        keyence!.BarcodeData = null;

        backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.BarcodeRead });

        await WaitFor(() => Seen(ReadPointActionType.NoBarcodeRead) != null, 8000);
        Assert.Null(Seen(ReadPointActionType.BarcodeRead));
        Assert.Contains("LOFF", keyence.ReceivedCommands);
    }

    [Fact]
    public async Task RemovingThePeripheralFromSettingsDetachesIt()
    {
        await StartWithKeyence();
        Assert.Equal(1, keyence!.ConnectionCount);

        backend.PushSettings(new SettingsRoot { Peripherals = [] });

        await WaitFor(() => keyence.ConnectionCount == 0 && manager!.PeripheralGroups!.Count == 0);
    }

    [Fact]
    public void ProcessorsReachEveryListenerEvenAfterOneThrows()
    {
        var triggerCount = 0;
        var actionCount = 0;
        triggers.OnTrigger += _ => throw new InvalidOperationException();
        triggers.OnTrigger += _ => triggerCount++;
        actions.OnAction += _ => throw new InvalidOperationException();
        actions.OnAction += _ => actionCount++;

        triggers.Trigger(new ReadPointTrigger { Type = ReadPointTriggerType.RfidClear });
        actions.WriteAction(new ReadPointAction { Type = ReadPointActionType.External });

        Assert.Single(triggersSeen);
        Assert.Equal(1, triggerCount);
        Assert.Single(actionsSeen);
        Assert.Equal(1, actionCount);
    }

    [Fact]
    public void GpiProcessorTurnsGpiChangeIntoStartAndStopTriggersPerSettings()
    {
        settings.Settings = new SettingsRoot
        {
            GpioBehaviour = new SettingsGpioBehaviour
            {
                GpiStartReadingBehaviour = new SettingsGpio { PortNumber = 1, Level = true },
                GpiStopReadingBehaviour = new SettingsGpio { PortNumber = 2, Level = true },
            },
        };
        void Gpi(int port, bool level) => actions.WriteAction(new ReadPointAction
            { Type = ReadPointActionType.GpiChange, Gpi = [new GpioState(port, level)] });

        Gpi(1, true);
        Gpi(2, true);
        Gpi(1, false);
        gpi.ReaderCanBeDirectlyControlledByGpi = true;
        Gpi(1, true);

        Assert.Equal([ReadPointTriggerType.RfidStartReading, ReadPointTriggerType.RfidStopReading],
            triggersSeen.Select(t => t.Type));
    }

    [Fact]
    public async Task ObservationFilterGivesArriveLeaveAndSummary()
    {
        settings.Settings = new SettingsRoot
        {
            ObservationFilter = new SettingsObservationFilter { TimeToLeave = 1, ActionProcessingInterval = 0.1 },
        };
        var epc = new Epc("303400000000000000000001");
        var start = DateTime.UtcNow;
        filter.AddObservations([new ReadPointObservation { Epc = epc, Antenna = 1, Rssi = -40, Timestamp = DateTime.UtcNow }]);
        filter.AddObservations([new ReadPointObservation { Epc = epc, Antenna = 1, Rssi = -30, Timestamp = DateTime.UtcNow }]);

        await WaitFor(() => Seen(ReadPointActionType.RfidArrive) != null);
        Assert.Equal([epc], Seen(ReadPointActionType.RfidArrive)!.Rfid.Epcs);
        Assert.Null(Seen(ReadPointActionType.RfidLeave));

        filter.CreateRfidSummary(start, DateTime.UtcNow, "trigger-1");
        var summary = Seen(ReadPointActionType.RfidSummary)!;
        Assert.Equal("trigger-1", summary.TriggerId);
        Assert.Equal(epc, summary.Rfid.Primary!.Epc);

        await WaitFor(() => Seen(ReadPointActionType.RfidLeave) != null, 3000);
        Assert.Equal([epc], Seen(ReadPointActionType.RfidLeave)!.Rfid.Epcs);
        Assert.Single(actionsSeen, a => a.Type == ReadPointActionType.RfidArrive);
    }

    [Fact]
    public async Task StreamMetricsTriggerWritesMetricsToTheBackend()
    {
        var received = new ConcurrentQueue<ReadPointMetrics>();
        backend.MetricsReceived += received.Enqueue;
        _ = backend.Run(run.Token);

        backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.StreamMetrics });

        await WaitFor(() => !received.IsEmpty, 3000);
        Assert.NotNull(received.First().Timestamp);
    }

    [Fact]
    public async Task AutomaticStopReadGivesRfidSummaryWithTheTriggerId()
    {
        settings.Settings = new SettingsRoot { Rfid = new SettingsRfid { Mode = Mode.Triggered } };
        var group = new PeripheralGroup("rfid", "1", 100, PeripheralConnectionTypeEnum.Embedded)
            { Peripherals = [new Peripheral { PeripheralType = typeof(OneTagRfidPeripheral) }] };
        manager = new PeripheralManager(backend, settings, filter, metrics, actions, triggers,
            [new FixedConnectionManager(group)], gpi);
        _ = manager.Run(run.Token);
        await WaitFor(() => group.Peripherals[0].PeripheralInstance?.ConnectionState == ConnectionStateEnum.Connected);

        const string triggerId = "65a1b2c3d4e5f60718293a4b";
        triggers.Trigger(new ReadPointTrigger
        {
            Type = ReadPointTriggerType.RfidStartReading, StoredIdAsString = triggerId,
            Rfid = new RfidTriggerParameters { AutomaticallyStop = true },
        });

        await WaitFor(() => Seen(ReadPointActionType.RfidSummary) != null);
        var summary = Seen(ReadPointActionType.RfidSummary)!;
        Assert.Equal(triggerId, summary.TriggerId);
        Assert.Equal(OneTagRfidPeripheral.Tag, summary.Rfid.Primary!.Epc);
        Assert.Equal(triggerId, actionsSeen.First(a => a.Type == ReadPointActionType.RfidEnabledChange).TriggerId);
    }

    private sealed class FixedConnectionManager(PeripheralGroup group) : IConnectionManager
    {
        public event Action<PeripheralGroup> OnDetached;
        public event Action<PeripheralGroup> OnAttached;
        public List<PeripheralGroup> ListPeripheralGroups() => [group];
    }

    /// <summary>An RFID reader without transport that sees one tag while reading.</summary>
    public sealed class OneTagRfidPeripheral(ITransport? transport) : GenericPeripheralService(transport), IPeripheralRfidInterface
    {
        public static readonly Epc Tag = new("303400000000000000000002");
        public RfidCapabilities RfidCapabilities => null;
        public bool RfidEnabled { get; private set; }
        public event Action<DateTime, RfidEnabledParameters> OnRfidEnabledChanged;
        public event Action<AntennaConnectionStatus> OnAntennaConnectionStatusChange;
        public event Action<List<ReadPointObservation>> OnObservations;
        public event Action<DateTime, string, RfidAccessResultParameters> OnRfidAccessResult;
        public event Action<DateTime, RfidStartReadingResultParameters> OnCannotStartReadingBecauseCharging;

        public Task RfidStartReading()
        {
            SetEnabled(true);
            OnObservations?.Invoke([new ReadPointObservation { Epc = Tag, Antenna = 1, Rssi = -30, Timestamp = DateTime.UtcNow }]);
            return Task.CompletedTask;
        }

        public Task RfidStopReading()
        {
            SetEnabled(false);
            return Task.CompletedTask;
        }

        public Task RfidAccess(string triggerId, RfidAccessParameters rfidAccessParameters) => Task.CompletedTask;

        private void SetEnabled(bool enabled)
        {
            RfidEnabled = enabled;
            OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters { Enabled = enabled });
        }
    }
}
