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

namespace Harmony.Tests.Devices;

/// <summary>
/// The program's wiring as in tests/Core: settings → SettingsConnectionManager → PeripheralManager
/// with the processors, filter, metrics and backend stand-in; every action is recorded.
/// </summary>
public sealed class PeripheralRig : IAsyncDisposable
{
    private readonly CancellationTokenSource run = new();
    private readonly MetricsService metrics;
    private readonly ObservationFilterService filter;
    private readonly GpiProcessorService gpi;
    public readonly SettingsService Settings;
    public readonly StandInBackend Backend;
    public readonly PeripheralManager Manager;
    public readonly ConcurrentQueue<ReadPointAction> Actions = new();
    private readonly Task managerRun;

    private readonly bool appBefore = HardwareInformation.App;

    /// <param name="app">HardwareInformation.App while running: the app lets the on-reader types (FXR) through.</param>
    public PeripheralRig(SettingsRoot settingsRoot, bool app = false)
    {
        HardwareInformation.LocationPath = Directory.CreateTempSubdirectory("device-tests").FullName;
        var triggers = new TriggerProcessorService();
        var actions = new ActionProcessorService();
        Settings = new SettingsService(Options.Create(new DeviceOptions { LevelSwitch = new LoggingLevelSwitch() }));
        Backend = new StandInBackend(Settings, triggers, actions, TextWriter.Null);
        metrics = new MetricsService(Backend, triggers);
        filter = new ObservationFilterService(Backend, actions, triggers, metrics, Settings);
        gpi = new GpiProcessorService(actions, triggers, Settings);
        actions.OnAction += Actions.Enqueue;
        settingsRoot.ObservationFilter ??= new SettingsObservationFilter { TimeToLeave = 1, ActionProcessingInterval = 0.1 };
        Settings.Settings = settingsRoot;
        HardwareInformation.App = app;
        Manager = new PeripheralManager(Backend, Settings, filter, metrics, actions, triggers,
            [new SettingsConnectionManager(Settings)], gpi);
        managerRun = Manager.Run(run.Token);
        _ = Backend.Run(run.Token);
    }

    public static SettingsRoot For(PeripheralType type, string address, int port, Mode mode = Mode.Triggered) => new()
    {
        Peripherals = [new SettingsPeripheral { PeripheralType = type, IpAddress = address, Port = port }],
        Rfid = new SettingsRfid { Mode = mode },
    };

    public IPeripheralInterface? Peripheral =>
        Manager.PeripheralGroups?.SelectMany(g => g.Peripherals).FirstOrDefault()?.PeripheralInstance;

    public Task WaitConnected(int timeoutMs = 8000) =>
        WaitFor(() => Peripheral?.ConnectionState == ConnectionStateEnum.Connected, timeoutMs);

    public void Trigger(ReadPointTriggerType type, Action<ReadPointTrigger>? set = null)
    {
        var trigger = new ReadPointTrigger { Type = type };
        set?.Invoke(trigger);
        Backend.PushTrigger(trigger);
    }

    public IEnumerable<ReadPointAction> All(ReadPointActionType type) => Actions.Where(a => a.Type == type);

    public ReadPointAction? Seen(ReadPointActionType type) => All(type).LastOrDefault();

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
        await managerRun.WaitAsync(TimeSpan.FromSeconds(10));
        await Manager.DisposeAsync();
        metrics.Dispose();
        filter.Dispose();
        gpi.Dispose();
        HardwareInformation.App = appBefore;
    }
}
