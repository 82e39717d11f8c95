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
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;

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
    private readonly PeripheralRig rig = new();
    private KeyenceBlDevice? keyence;

    public Task InitializeAsync() => Task.CompletedTask;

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
        keyence = new KeyenceBlDevice(KeyencePort);
        rig.Start(KeyenceSettings());
        await rig.WaitConnected(5000);
    }

    [Fact]
    public async Task KeyenceFromSettingsConnectsAndReadsBarcode()
    {
        await StartWithKeyence();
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
        keyence!.BarcodeData = null;

        rig.Backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.BarcodeRead });

        await WaitFor(() => rig.Seen(ReadPointActionType.NoBarcodeRead) != null, 8000);
        Assert.Null(rig.Seen(ReadPointActionType.BarcodeRead));
        Assert.Contains("LOFF", keyence.ReceivedCommands);
    }

    [Fact]
    public async Task RemovingThePeripheralFromSettingsDetachesIt()
    {
        await StartWithKeyence();
        Assert.Equal(1, keyence!.ConnectionCount);

        rig.Backend.PushSettings(new SettingsRoot { Peripherals = [] });

        await WaitFor(() => keyence.ConnectionCount == 0 && rig.Manager.PeripheralGroups!.Count == 0);
    }

    [Fact]
    public void ProcessorsReachEveryListenerEvenAfterOneThrows()
    {
        var triggerCount = 0;
        var actionCount = 0;
        rig.TriggerProcessor.OnTrigger += _ => throw new InvalidOperationException();
        rig.TriggerProcessor.OnTrigger += _ => triggerCount++;
        rig.ActionProcessor.OnAction += _ => throw new InvalidOperationException();
        rig.ActionProcessor.OnAction += _ => actionCount++;

        rig.TriggerProcessor.Trigger(new ReadPointTrigger { Type = ReadPointTriggerType.RfidClear });
        rig.ActionProcessor.WriteAction(new ReadPointAction { Type = ReadPointActionType.External });

        Assert.Single(rig.Triggers);
        Assert.Equal(1, triggerCount);
        Assert.Single(rig.Actions);
        Assert.Equal(1, actionCount);
    }

    [Fact]
    public void GpiProcessorTurnsGpiChangeIntoStartAndStopTriggersPerSettings()
    {
        rig.Settings.Settings = new SettingsRoot
        {
            GpioBehaviour = new SettingsGpioBehaviour
            {
                GpiStartReadingBehaviour = new SettingsGpio { PortNumber = 1, Level = true },
                GpiStopReadingBehaviour = new SettingsGpio { PortNumber = 2, Level = true },
            },
        };
        void Gpi(int port, bool level) => rig.ActionProcessor.WriteAction(new ReadPointAction
            { Type = ReadPointActionType.GpiChange, Gpi = [new GpioState(port, level)] });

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
            ObservationFilter = new SettingsObservationFilter { TimeToLeave = 1, ActionProcessingInterval = 0.1 },
        };
        var epc = new Epc("303400000000000000000001");
        var start = DateTime.UtcNow;
        rig.Filter.AddObservations([new ReadPointObservation { Epc = epc, Antenna = 1, Rssi = -40, Timestamp = DateTime.UtcNow }]);
        rig.Filter.AddObservations([new ReadPointObservation { Epc = epc, Antenna = 1, Rssi = -30, Timestamp = DateTime.UtcNow }]);

        await WaitFor(() => rig.Seen(ReadPointActionType.RfidArrive) != null);
        Assert.Equal([epc], rig.Seen(ReadPointActionType.RfidArrive)!.Rfid.Epcs);
        Assert.Null(rig.Seen(ReadPointActionType.RfidLeave));

        rig.Filter.CreateRfidSummary(start, DateTime.UtcNow, "trigger-1");
        var summary = rig.Seen(ReadPointActionType.RfidSummary)!;
        Assert.Equal("trigger-1", summary.TriggerId);
        Assert.Equal(epc, summary.Rfid.Primary!.Epc);

        await WaitFor(() => rig.Seen(ReadPointActionType.RfidLeave) != null, 3000);
        Assert.Equal([epc], rig.Seen(ReadPointActionType.RfidLeave)!.Rfid.Epcs);
        Assert.Single(rig.Actions, a => a.Type == ReadPointActionType.RfidArrive);
    }

    [Fact]
    public async Task StreamMetricsTriggerWritesMetricsToTheBackend()
    {
        var received = new ConcurrentQueue<ReadPointMetrics>();
        rig.Backend.MetricsReceived += received.Enqueue;
        _ = rig.RunBackend();

        rig.Backend.PushTrigger(new ReadPointTrigger { Type = ReadPointTriggerType.StreamMetrics });

        await WaitFor(() => !received.IsEmpty, 3000);
        Assert.NotNull(received.First().Timestamp);
    }

    [Fact]
    public async Task AutomaticStopReadGivesRfidSummaryWithTheTriggerId()
    {
        var group = new PeripheralGroup("rfid", "1", 100, PeripheralConnectionTypeEnum.Embedded)
            { Peripherals = [new Peripheral { PeripheralType = typeof(OneTagRfidPeripheral) }] };
        rig.Start(new SettingsRoot { Rfid = new SettingsRfid { Mode = Mode.Triggered } }, connections: new FixedConnectionManager(group));
        await WaitFor(() => group.Peripherals[0].PeripheralInstance?.ConnectionState == ConnectionStateEnum.Connected);

        const string triggerId = "65a1b2c3d4e5f60718293a4b";
        rig.TriggerProcessor.Trigger(new ReadPointTrigger
        {
            Type = ReadPointTriggerType.RfidStartReading, StoredIdAsString = triggerId,
            Rfid = new RfidTriggerParameters { AutomaticallyStop = true },
        });

        await WaitFor(() => rig.Seen(ReadPointActionType.RfidSummary) != null);
        var summary = rig.Seen(ReadPointActionType.RfidSummary)!;
        Assert.Equal(triggerId, summary.TriggerId);
        Assert.Equal(OneTagRfidPeripheral.Tag, summary.Rfid.Primary!.Epc);
        Assert.Equal(triggerId, rig.Actions.First(a => a.Type == ReadPointActionType.RfidEnabledChange).TriggerId);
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
