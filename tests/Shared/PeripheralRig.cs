using System.Collections.Concurrent;
using Backend;
using HarmonyCommon.Models.ReadPoints.Actions;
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
using HarmonyReaderCommon.Settings;
using HarmonyReaderCommon.TriggerProcessor;
using Microsoft.Extensions.Options;
using Serilog.Core;

namespace Harmony.Tests.Shared;

/// <summary>
/// The program's wiring: settings, trigger/action processors, metrics, observation filter, GPI
/// processor and backend stand-in; Start adds SettingsConnectionManager (or the given one) →
/// PeripheralManager. Every action and trigger is recorded.
/// </summary>
public sealed class PeripheralRig : IAsyncDisposable
{
    /// <summary>
    /// One token serves both the backend and the manager, so cancelling it in DisposeAsync ends
    /// both loops.
    /// </summary>
    private readonly CancellationTokenSource run = new();
    public readonly TriggerProcessorService TriggerProcessor = new();
    public readonly ActionProcessorService ActionProcessor = new();
    public readonly SettingsService Settings;
    public readonly StandInBackend Backend;
    public readonly MetricsService Metrics;
    public readonly ObservationFilterService Filter;
    public readonly GpiProcessorService Gpi;
    public PeripheralManager Manager { get; private set; }
    /// <summary>
    /// Concurrent queues let tests enumerate them while events are still being added.
    /// </summary>
    public readonly ConcurrentQueue<ReadPointAction> Actions = new();
    public readonly ConcurrentQueue<ReadPointTrigger> Triggers = new();
    /// <summary>
    /// Starts as a completed task, so DisposeAsync can await it even if Start never ran.
    /// </summary>
    private Task managerRun = Task.CompletedTask;

    /// <summary>
    /// Captured at construction, so DisposeAsync can restore the static flag for later tests.
    /// </summary>
    private readonly bool appBefore = HardwareInformation.App;

    /// <summary>The chain without a peripheral manager; Start runs one.</summary>
    public PeripheralRig()
    {
        // Points the static location at a fresh temporary directory for each rig.
        HardwareInformation.LocationPath = Directory.CreateTempSubdirectory("reader-tests").FullName;
        Settings = new SettingsService(Options.Create(new DeviceOptions { LevelSwitch = new LoggingLevelSwitch() }));
        Backend = new StandInBackend(Settings, TriggerProcessor, ActionProcessor, TextWriter.Null);
        Metrics = new MetricsService(Backend, TriggerProcessor);
        Filter = new ObservationFilterService(Backend, ActionProcessor, TriggerProcessor, Metrics, Settings);
        Gpi = new GpiProcessorService(ActionProcessor, TriggerProcessor, Settings);
        // Subscribed before anything runs, so no action or trigger is missed.
        ActionProcessor.OnAction += Actions.Enqueue;
        TriggerProcessor.OnTrigger += Triggers.Enqueue;
    }

    /// <param name="app">HardwareInformation.App while running: the app lets the on-reader types (FXR) through.</param>
    public PeripheralRig(SettingsRoot settingsRoot, bool app = false) : this() => Start(settingsRoot, app);

    public void Start(SettingsRoot settingsRoot, bool app = false, IConnectionManager? connections = null)
    {
        Settings.Settings = settingsRoot;
        HardwareInformation.App = app;
        // The backend connects (and pushes the settings again) first: a settings push while a
        // peripheral is still connecting is applied to it unconnected.
        _ = RunBackend();
        // Without a given connection manager, the peripherals come from the settings.
        Manager = new PeripheralManager(Backend, Settings, Filter, Metrics, ActionProcessor, TriggerProcessor,
            [connections ?? new SettingsConnectionManager(Settings)], Gpi);
        // Kept so DisposeAsync can wait for the loop to finish.
        managerRun = Manager.Run(run.Token);
    }

    public Task RunBackend() => Backend.Run(run.Token);

    /// <summary>
    /// The small filter times let arrive actions appear within WaitFor's timeouts.
    /// </summary>
    public static SettingsRoot For(PeripheralType type, string address, int port, Mode mode = Mode.Triggered) => new()
    {
        Peripherals = [new SettingsPeripheral { PeripheralType = type, IpAddress = address, Port = port }],
        Rfid = new SettingsRfid { Mode = mode },
        ObservationFilter = new SettingsObservationFilter { TimeToLeave = 1, ActionProcessingInterval = 0.1 },
    };

    /// <summary>
    /// Returns the first peripheral of any group, or null while the manager has no groups or
    /// peripherals.
    /// </summary>
    public IPeripheralInterface? Peripheral =>
        Manager.PeripheralGroups?.SelectMany(g => g.Peripherals).FirstOrDefault()?.PeripheralInstance;

    public Task WaitConnected(int timeoutMs = 8000) =>
        WaitFor(() => Peripheral?.ConnectionState == ConnectionStateEnum.Connected, timeoutMs);

    public void Trigger(ReadPointTriggerType type, Action<ReadPointTrigger>? set = null)
    {
        var trigger = new ReadPointTrigger { Type = type };
        // Lets a test fill in the trigger before it is pushed.
        set?.Invoke(trigger);
        Backend.PushTrigger(trigger);
    }

    public IEnumerable<ReadPointAction> All(ReadPointActionType type) => Actions.Where(a => a.Type == type);

    /// <summary>
    /// Returns the latest action of the type, or null if there is none.
    /// </summary>
    public ReadPointAction? Seen(ReadPointActionType type) => All(type).LastOrDefault();

    /// <summary>
    /// Polls every 20 ms. A condition that is already true returns without delay, and the assertion
    /// fails the test once the deadline passes with the condition still false.
    /// </summary>
    public static async Task WaitFor(Func<bool> condition, int timeoutMs = 5000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < until, "condition not reached in time");
            await Task.Delay(20);
        }
    }

    public async ValueTask DisposeAsync()
    {
        run.Cancel();
        // WaitAsync throws TimeoutException if the manager loop has not ended within 10 seconds.
        await managerRun.WaitAsync(TimeSpan.FromSeconds(10));
        // Manager is null only when Start never ran.
        if (Manager != null) await Manager.DisposeAsync();
        Metrics.Dispose();
        Filter.Dispose();
        Gpi.Dispose();
        HardwareInformation.App = appBefore;
    }
}
