/*
 * Extends the shared peripheral manager with two operations: toggling whether one peripheral group
 * is active, and asking every connection manager to scan for groups. The toggle runs in the
 * background. It flips the group's Active flag, then stops and restarts all peripherals so the
 * changed set takes effect. Failures are only logged.
 */
using AsyncAwaitBestPractices;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using Serilog;

namespace HarmonyApp.Peripherals;

public class ScanningPeripheralManager : PeripheralManager
{
    private static readonly ILogger Log = Serilog.Log.ForContext<ScanningPeripheralManager>();

    public ScanningPeripheralManager(
        IBackendInterface backend,
        ISettingsInterface settings,
        IObservationFilterInterface observationFilter,
        IMetricsInterface metrics,
        IActionProcessorInterface actionProcessor,
        ITriggerProcessorInterface triggerProcessor,
        IEnumerable<IConnectionManager> connectionManagers,
        IGpiProcessorInterface gpiProcessor)
        : base(backend, settings, observationFilter, metrics, actionProcessor, triggerProcessor, connectionManagers,
            gpiProcessor)
    {
    }

    public void ChangePeripheralGroupActive(int id)
    {
        async Task ChangeActiveReaderAsync()
        {
            var pg = PeripheralGroups.FirstOrDefault(p => p.Id == id);
            // An unknown id changes nothing and triggers no restart.
            if (pg is null)
            {
                return;
            }

            pg.Active = !pg.Active;
            // The stop must finish before the start, so that the restart sees the flipped Active
            // flag.
            await StopPeripherals(RunCancellationToken);
            await StartPeripherals();
        }

        // The call returns at once, and any exception from the toggle is logged rather than thrown
        // to the caller.
        ChangeActiveReaderAsync().SafeFireAndForget(ex => Log.Error(ex, $"Exception in {nameof(ChangeActiveReaderAsync)}"));
    }

    public void StartScanningForAvailablePeripheralGroups()
    {
        foreach (var cm in ConnectionManagers)
        {
            cm.StartScanningForAvailablePeripheralGroups();
        }
    }
}
