using System.Collections.Concurrent;
using Backend;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon;
using HarmonyReaderCommon.ActionProcessor;
using HarmonyReaderCommon.ConnectionManagers;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.GpiProcessor;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Metrics;
using HarmonyReaderCommon.Models;
using HarmonyReaderCommon.ObservationFilter;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using HarmonyReaderCommon.Settings;
using HarmonyReaderCommon.TriggerProcessor;
using Microsoft.Extensions.Options;
using Serilog.Core;

namespace Harmony.Tests.Kathrein;

/// <summary>
/// The reader core joined as the program joins it (settings, processors, metrics, observation
/// filter, backend stand-in, SettingsConnectionManager and PeripheralManager), running the one
/// network peripheral the given settings name. Shared by the network reader tests.
/// </summary>
public sealed class NetworkReaderHost : IAsyncDisposable
{
    private readonly CancellationTokenSource run = new();
    private readonly TriggerProcessorService triggers = new();
    private readonly ActionProcessorService actions = new();
    private readonly ObservationFilterService filter;
    private readonly GpiProcessorService gpi;

    public NetworkReaderHost(SettingsRoot settingsRoot)
    {
        HardwareInformation.LocationPath = Directory.CreateTempSubdirectory("reader-tests").FullName;
        settingsRoot.ObservationFilter ??= new SettingsObservationFilter { TimeToLeave = 1, ActionProcessingInterval = 0.1 };
        Settings = new SettingsService(Options.Create(new DeviceOptions { LevelSwitch = new LoggingLevelSwitch() }));
        Backend = new StandInBackend(Settings, triggers, actions, TextWriter.Null);
        Metrics = new MetricsService(Backend, triggers);
        filter = new ObservationFilterService(Backend, actions, triggers, Metrics, Settings);
        gpi = new GpiProcessorService(actions, triggers, Settings);
        actions.OnAction += Actions.Enqueue;
        Settings.Settings = settingsRoot;
        // The backend connects (and pushes the settings again) first: a settings push while a
        // peripheral is still connecting is applied to it unconnected.
        _ = Backend.Run(run.Token);
        Manager = new PeripheralManager(Backend, Settings, filter, Metrics, actions, triggers,
            [new SettingsConnectionManager(Settings)], gpi);
        _ = Manager.Run(run.Token);
    }

    public SettingsService Settings { get; }
    public StandInBackend Backend { get; }
    public MetricsService Metrics { get; }
    public PeripheralManager Manager { get; }
    public ConcurrentQueue<ReadPointAction> Actions { get; } = new();

    public IPeripheralInterface? Peripheral =>
        Manager.PeripheralGroups?.SelectMany(g => g.Peripherals).FirstOrDefault()?.PeripheralInstance;

    public Task Connected() => WaitFor(() => Peripheral?.ConnectionState == ConnectionStateEnum.Connected);

    public ReadPointAction? Seen(ReadPointActionType type) => Actions.LastOrDefault(a => a.Type == type);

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
        await Manager.DisposeAsync();
        Metrics.Dispose();
        filter.Dispose();
        gpi.Dispose();
    }
}
