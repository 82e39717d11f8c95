/*
 * Coordinates the hardware peripherals that the connection managers discover. It picks which
 * peripheral groups to activate, creates their transports and drivers by reflection, and routes
 * driver events into the action processor, metrics, observation filter and backend. Every command
 * sent to a device goes through one operation queue. Triggers, backend connection changes, new
 * settings, the periodic NTP and battery loops and peripheral connect events all feed
 * EnqueueOperation, and a single background loop pops and runs one operation at a time under a
 * per-operation timeout. Run must be called after construction: until it assigns PeripheralGroups,
 * attach and detach events are ignored and only ApplySettings operations can be queued. In
 * AutoTriggered RFID mode a duty-cycled tag search runs between queued operations and switches to
 * full reading when a strong enough tag is seen.
 */
using AsyncAwaitBestPractices;
using HarmonyCommon;
using HarmonyCommon.Models;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Metrics;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement;

/// <summary>
/// Owns the peripheral lifecycle and the operation queue; DisposeAsync cancels the background loops
/// and stops every known group, whether or not it is active.
/// </summary>
public class PeripheralManager : IAsyncDisposable
{
    /// <summary>
    /// Static, so it is shared by all instances. Inside the class the name Log means this field,
    /// which is why later lines call it either Log or PeripheralManager.Log; both refer to the same
    /// logger.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext<PeripheralManager>();
    /// <summary>
    /// Set when a start-reading operation applied trigger-specific overrides to a reader. The
    /// stop-reading operation then re-applies the configured settings and clears the flag.
    /// </summary>
    private bool rfidSettingsOverwritten;
    /// <summary>
    /// True while auto-triggered mode is in its full-reading phase after a strong tag was seen. It
    /// decides whether search-phase observations reach the observation filter and makes the search
    /// loop idle instead of cycling.
    /// </summary>
    private bool rfidAutoTriggeredIsActive;

    /// <summary>
    /// Holds one pending automatic-stop token source per RFID peripheral, for readers that cannot
    /// stop by themselves. Cancelling an entry makes AutomaticallyStop issue its stop at once.
    /// Entries are removed either by that method's finally block or by
    /// PerformRfidStopReadingOperation.
    /// </summary>
    private readonly ConcurrentDictionary<IPeripheralRfidInterface, CancellationTokenSource>
        rfidAutomaticallyStopCancellationTokenSources = new();

    /// <summary>
    /// Shared by the NTP and battery check loops, so one Cancel in DisposeAsync ends both.
    /// </summary>
    private readonly CancellationTokenSource checkLoopCancellationTokenSource = new();
    private readonly CancellationTokenSource rfidOperationsQueueCancellationTokenSource = new();
    /// <summary>
    /// These three tasks are started in the constructor and awaited, with exceptions logged, in
    /// DisposeAsync.
    /// </summary>
    private readonly Task ntpCheckLoopTask;
    private readonly Task batteryCheckLoopTask;
    private readonly Task peripheralOperationsQueueLoop;
    private readonly IActionProcessorInterface actionProcessor;
    private readonly IBackendInterface backend;
    private readonly IObservationFilterInterface observationFilter;
    private readonly IMetricsInterface metrics;
    private readonly ISettingsInterface settings;
    private readonly IGpiProcessorInterface gpiProcessor;
    /// <summary>
    /// Both intervals are waited before the first enqueue, so the first NTP check comes five
    /// minutes after construction and the first battery check comes thirty seconds after.
    /// </summary>
    private readonly TimeSpan ntpCheckInterval = TimeSpan.FromMinutes(5);
    private readonly TimeSpan batteryCheckInterval = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Milliseconds a reader without native automatic stop keeps reading before AutomaticallyStop
    /// stops it.
    /// </summary>
    private const int RfidAutomaticallyStopDefaultTimeout = 500;
    /// <summary>
    /// Replaced only when the search loop is not running. IsAutoTriggeredLoopRunning is derived
    /// from this source: the loop counts as running while the source exists and has not been
    /// cancelled.
    /// </summary>
    private CancellationTokenSource? rfidAutoTriggeredLoopCancellationTokenSource;
    private Task? rfidAutoTriggeredLoopTask;
    /// <summary>
    /// Set by Run. StartPeripherals waits for the semaphore on this token and links each
    /// peripheral's token source to it. Before Run it is the default token, which never cancels.
    /// </summary>
    protected CancellationToken RunCancellationToken;
    /// <summary>
    /// Id of the most recent RfidStartReading or RfidStopReading trigger. It is attached to
    /// RfidEnabledChange actions and RFID summaries, and it is reset to null after an
    /// automatic-stop read finishes.
    /// </summary>
    private string rfidStartStopLastTriggerId;
    /// <summary>
    /// Time the reader reported itself enabled during an automatic-stop read. CreateRfidSummary
    /// uses it as the start of the summary window.
    /// </summary>
    private DateTime? rfidAutomaticallyStopStarted;

    /// <summary>
    /// The single queue that serialises device commands. EnqueueOperation checks it for duplicates,
    /// RfidOperationsReaderLoop drains it, and it is cleared when peripherals start or stop and
    /// when any peripheral disconnects.
    /// </summary>
    private readonly HarmonyQueue<PeripheralOperation> peripheralOperationsQueue = new();

    /// <summary>
    /// One slot, so StartPeripherals and StopPeripherals never run at the same time, even when
    /// attach and detach events overlap.
    /// </summary>
    private readonly SemaphoreSlim semaphoreSlim = new(1, 1);

    /// <summary>
    /// A single object that collects RFID and GPIO capabilities as peripherals connect, and is
    /// handed to the backend after each connect.
    /// </summary>
    private readonly ReaderCapabilities capabilities = new();
    /// <summary>
    /// Inactivity timer for auto-triggered reading. Each strong observation restarts it, and when
    /// it elapses the full-reading phase ends.
    /// </summary>
    private readonly System.Timers.Timer rfidAutoTriggeredActiveTimer = new();

    /// <summary>
    /// Null until Run lists the groups. Attach and detach replace the whole list instead of
    /// changing it in place, while DecideWhichPeripheralsToActivate only flips the Active flags.
    /// </summary>
    public List<PeripheralGroup>? PeripheralGroups { get; private set; }
    protected IEnumerable<IConnectionManager>? ConnectionManagers { get; set; }

    /// <summary>
    /// Raised after most state changes: activation decisions, start and stop, peripheral connection
    /// changes and battery status changes.
    /// </summary>
    public event Action? PeripheralGroupsChanged;

    /// <summary>
    /// Builds a new flattened list of the peripherals in active groups on every access, and yields
    /// null before Run has assigned PeripheralGroups.
    /// </summary>
    private List<Peripheral>? ActivePeripherals =>
        PeripheralGroups?.Where(p => p.Active == true).SelectMany(p => p.Peripherals).ToList();

    /// <summary>
    /// Wires events and starts the check loops and the queue loop at once, before Run. Because
    /// ShouldEnqueueOperation then finds no peripherals, only ApplySettings operations can be
    /// queued until Run has started devices.
    /// </summary>
    public PeripheralManager(
        IBackendInterface backend,
        ISettingsInterface settings,
        IObservationFilterInterface observationFilter,
        IMetricsInterface metrics,
        IActionProcessorInterface actionProcessor,
        ITriggerProcessorInterface triggerProcessor,
        IEnumerable<IConnectionManager> connectionManagers,
        IGpiProcessorInterface gpiProcessor)
    {
        Log.Information("Starting peripheral manager...");
        this.backend = backend;
        this.settings = settings;
        this.observationFilter = observationFilter;
        this.metrics = metrics;
        this.actionProcessor = actionProcessor;
        this.gpiProcessor = gpiProcessor;
        ConnectionManagers = connectionManagers;

        // Backend connection changes are queued so that they reach the peripherals in order with
        // the other device commands.
        backend.OnConnected += BackendOnOnConnected;
        backend.OnDisconnected += BackendOnOnDisconnected;

        // Start triggers are dropped unless the RFID mode is Triggered; all other triggers are
        // queued.
        triggerProcessor.OnTrigger += trigger =>
        {
            var settingsRoot = settings.Settings;
            if (trigger.Type == ReadPointTriggerType.RfidStartReading)
            {
                if (settingsRoot?.Rfid?.Mode != Mode.Triggered)
                {
                    Log.Information("Ignoring RfidStartReading due to configuration");
                    return;
                }
            }

            // Only start and stop triggers update the stored id, so later RfidEnabledChange
            // actions carry the trigger that caused them.
            if (trigger.Type is ReadPointTriggerType.RfidStartReading or ReadPointTriggerType.RfidStopReading)
                rfidStartStopLastTriggerId = trigger.StoredIdAsString;

            // FromTrigger may yield null, which EnqueueOperation ignores; deduplication and the
            // capability filter apply here as for every other operation.
            EnqueueOperation(PeripheralOperation.FromTrigger(trigger));
        };

        // Ends full reading when no strong tag has restarted the timer within its interval.
        rfidAutoTriggeredActiveTimer.Elapsed += async (o, a) => { await SetRfidAutoTriggeredActiveReading(false); };

        // New settings are applied through the queue by OnNewSettings, not on the thread that
        // raised the event.
        settings.OnNewSettings += OnNewSettings;

        // The loops start running here and share checkLoopCancellationTokenSource.
        ntpCheckLoopTask = NtpCheck(checkLoopCancellationTokenSource.Token);

        batteryCheckLoopTask = BatteryCheck(checkLoopCancellationTokenSource.Token);

        // The operations loop is started through SafeFireAndForget, so exceptions that escape it
        // are logged by this handler instead of faulting the stored task.
        peripheralOperationsQueueLoop = Task.Run(() => SafeFireAndForgetExtensions.SafeFireAndForget(
            RfidOperationsReaderLoop(rfidOperationsQueueCancellationTokenSource.Token),
            ex => { Log.Error(ex, "Exception in RfidOperationsQueue"); }));

        Log.Information("Started peripheral manager");
    }

    /// <summary>
    /// Enqueues an NtpCheckOperation every five minutes until cancelled. Cancellation during the
    /// delay ends the loop quietly through the empty catch.
    /// </summary>
    private async Task NtpCheck(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(ntpCheckInterval, cancellationToken);

                EnqueueOperation(new NtpCheckOperation());
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Same pattern as NtpCheck, enqueuing a BatteryCheckOperation every thirty seconds.
    /// </summary>
    private async Task BatteryCheck(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(batteryCheckInterval, cancellationToken);

                EnqueueOperation(new BatteryCheckOperation());
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Runs one session. It starts every connection manager in parallel, subscribes to their attach
    /// and detach events, collects the groups they list and starts scanning. It then orders the
    /// groups by priority, activates and starts peripherals, and waits for cancellation. On the way
    /// out it stops peripherals within a five-second budget and unsubscribes.
    /// </summary>
    public async Task Run(CancellationToken cancellationToken)
    {
        Log.Information("Running peripheral manager...");
        // When Run is called again, the groups from the previous session are stopped before new
        // discovery starts.
        if (PeripheralGroups != null)
        {
            foreach (var peripheralGroup in PeripheralGroups)
            {
                await peripheralGroup.Stop();
            }
        }

        // Must be set before StartPeripherals, which waits on this token and links each
        // peripheral's token source to it.
        RunCancellationToken = cancellationToken;

        var foundPeripheralGroups = new List<PeripheralGroup>();

        // Started with CancellationToken.None, so cancelling the run token does not interrupt a
        // manager's start-up.
        await Task.WhenAll(ConnectionManagers.Select(c => c.Start(CancellationToken.None)));

        foreach (var connectionManager in ConnectionManagers)
        {
            // On a first run, PeripheralGroups is still null here, so attach and detach events
            // raised during this loop are ignored by their handlers.
            connectionManager.OnAttached += OnAttached;
            connectionManager.OnDetached += OnDetached;

            connectionManager.Run(cancellationToken);

            // A manager that fails to list its groups is logged and skipped; the other managers
            // still contribute groups.
            try
            {
                var peripheralGroupsReturned = connectionManager.ListPeripheralGroups();
                foundPeripheralGroups.AddRange(peripheralGroupsReturned);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in ListAvailablePeripheralGroups for connectionManager {ConnectionManager}",
                    connectionManager.GetType().Name);
            }

            connectionManager.StartScanningForAvailablePeripheralGroups();
        }

        // OrderBy is ascending and stable, so a lower Priority value comes first, and groups with
        // equal priority keep the order in which the managers were visited.
        PeripheralGroups = foundPeripheralGroups.OrderBy(n => n.Priority)
            .ToList();

        DecideWhichPeripheralsToActivate();

        await StartPeripherals();

        try
        {
            // Parks until the run token is cancelled; the resulting OperationCanceledException is
            // the normal way out and is swallowed.
            await cancellationToken;
        }
        catch (OperationCanceledException)
        {
        }

        // This token only bounds the semaphore wait inside StopPeripherals; the group Stop calls
        // there take no token.
        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        try
        {
            // StopPeripherals stops only groups whose Active flag is not true; DisposeAsync later
            // stops every group.
            await StopPeripherals(cts.Token);
        }
        catch (OperationCanceledException e)
        {
            Log.Warning(e, "Time-out in stopping peripherals when stopping peripheralManager");
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception in stopping peripherals when stopping peripheralManager");
        }
        finally
        {
            cts.Dispose();
        }

        // Unsubscribing keeps a later Run from attaching the same handlers twice.
        foreach (var connectionManager in ConnectionManagers)
        {
            connectionManager.OnAttached -= OnAttached;
            connectionManager.OnDetached -= OnDetached;
        }

        Log.Information("Stopped running peripheral manager");
    }

    private void BackendOnOnDisconnected()
    {
        EnqueueOperation(new BackendConnectionStateChangeOperation(false));
    }

    private void BackendOnOnConnected()
    {
        EnqueueOperation(new BackendConnectionStateChangeOperation(true));
    }

    /// <summary>
    /// Ignored before Run has assigned PeripheralGroups, since ActivePeripherals is null then.
    /// </summary>
    private void OnNewSettings(SettingsRoot? newSettings)
    {
        if (ActivePeripherals == null)
            return;

        EnqueueOperation(new ApplySettingsOperation(newSettings));
    }

    /// <summary>
    /// Picks active peripherals whose driver instance implements T and whose token source has not
    /// been cancelled. Returns an empty list, never null, when nothing matches or when there are no
    /// groups yet.
    /// </summary>
    private List<T> GetPeripheralInterfacesOfType<T>()
    {
        return ActivePeripherals?.Where(a =>
                a.PeripheralInstance is T && !a.CancellationTokenSource.IsCancellationRequested)
                       .Select(a => (T)a.PeripheralInstance)
                       .ToList() ?? new List<T>();
    }

    /// <summary>
    /// The property pattern also skips peripherals whose token source is null, meaning they were
    /// never started.
    /// </summary>
    private List<IPeripheralInterface> GetPeripheralInterfaces()
    {
        return ActivePeripherals?.Where(a =>
                a.CancellationTokenSource is { IsCancellationRequested: false })
                       .Select(a => a.PeripheralInstance)
                       .ToList() ?? new List<IPeripheralInterface>();
    }

    /// <summary>
    /// Event handlers stay synchronous; the async work runs detached, and any exception it throws
    /// is logged.
    /// </summary>
    private void OnDetached(PeripheralGroup detachedPeripheralGroup)
    {
        OnDetachedAsync(detachedPeripheralGroup).SafeFireAndForget(ex =>
        {
            Log.Error(ex, "Exception in OnDetachedAsync");
        });
    }

    /// <summary>
    /// Stops the matching group, removes it from a new copy of the list and, if it had been active,
    /// re-decides activation and restarts peripherals. Matching uses the group's Equals, not
    /// reference identity.
    /// </summary>
    private async Task OnDetachedAsync(PeripheralGroup detachedPeripheralGroup)
    {
        Log.Information("OnDetached {PeripheralGroup}", detachedPeripheralGroup);
        if (PeripheralGroups == null)
        {
            Log.Information("Initial peripheral group check not done, ignoring OnDetached");
            return;
        }

        var foundPeripheralGroup = PeripheralGroups.Find(p => p.Equals(detachedPeripheralGroup));
        // Null when the detached group was not in the list, which sends it down the else branch
        // like an inactive group.
        var wasActive = foundPeripheralGroup?.Active;
        if (foundPeripheralGroup != null)
        {
            await foundPeripheralGroup.Stop();
        }

        PeripheralGroups = PeripheralGroups.Where(p => !p.Equals(detachedPeripheralGroup)).ToList();

        // A removed active group can let another group become active. Stop then Start stops the
        // groups that were just deactivated and starts any active ones that have no driver
        // instance yet.
        if (wasActive == true)
        {
            DecideWhichPeripheralsToActivate();
            await StopPeripherals(RunCancellationToken);
            await StartPeripherals();
        }
        else
        {
            PeripheralGroupsChanged?.Invoke();
        }

        PeripheralGroupsChanged?.Invoke();
    }

    private void OnAttached(PeripheralGroup attachedPeripheralGroup)
    {
        OnAttachedAsync(attachedPeripheralGroup).SafeFireAndForget(ex =>
        {
            Log.Error(ex, "Exception in OnAttachedAsync");
        });
    }

    /// <summary>
    /// Adds a group not yet known and redoes activation. A group that is already present, by
    /// Equals, only raises the change event.
    /// </summary>
    private async Task OnAttachedAsync(PeripheralGroup attachedPeripheralGroup)
    {
        Log.Information("OnAttached {PeripheralGroup}", attachedPeripheralGroup);

        if (PeripheralGroups == null)
        {
            Log.Information("Initial peripheral group check not done, ignoring OnAttached");
            return;
        }

        if (!PeripheralGroups.Exists(a => a.Equals(attachedPeripheralGroup)))
        {
            // A new list is built so that code currently enumerating the old one sees a stable
            // list.
            var newList = PeripheralGroups.ToList();
            newList.Add(attachedPeripheralGroup);
            PeripheralGroups = newList;

            DecideWhichPeripheralsToActivate();

            await StopPeripherals(RunCancellationToken);
            await StartPeripherals();
        }
        else
        {
            PeripheralGroupsChanged?.Invoke();
        }
    }

    /// <summary>
    /// Chooses the active groups. Every group with barcode capability is always activated. Beyond
    /// that, only the first RFID-capable group in priority order can be active, so groups with
    /// neither capability stay inactive, and RFID-only groups after the first do too. For example,
    /// with A (priority 1, RFID only) and B (priority 2, barcode only), the final branch activates
    /// both.
    /// </summary>
    private void DecideWhichPeripheralsToActivate()
    {
        // Everything is reset first, so flags from a previous decision never carry over.
        PeripheralGroups.ForEach(p => p.Active = false);

        var allPeripheralGroups = PeripheralGroups.OrderBy(p => p.Priority).ToList();

        var barcodeReaders = allPeripheralGroups.Where(p => p.HasCapability<IPeripheralBarcodeInterface>())
                                                .ToList();

        barcodeReaders.ForEach(b => b.Active = true);

        // Find on the ordered list returns the group with the lowest Priority value that has the
        // capability.
        var rfidPeripheralGroup = allPeripheralGroups.Find(p => p.HasCapability<IPeripheralRfidInterface>());
        var barcodePeripheralGroup = allPeripheralGroups.Find(p => p.HasCapability<IPeripheralBarcodeInterface>());

        // Returns without raising PeripheralGroupsChanged when no group has either capability; all
        // groups stay inactive.
        if (barcodePeripheralGroup == null && rfidPeripheralGroup == null)
            return;

        if (barcodePeripheralGroup == null)
        {
            rfidPeripheralGroup.Active = true;
            PeripheralGroupsChanged?.Invoke();
            return;
        }

        if (rfidPeripheralGroup == null)
        {
            barcodePeripheralGroup.Active = true;
            PeripheralGroupsChanged?.Invoke();
            return;
        }

        // One group that does both jobs is the only RFID group activated.
        if (rfidPeripheralGroup.Equals(barcodePeripheralGroup))
        {
            rfidPeripheralGroup.Active = true;
            PeripheralGroupsChanged?.Invoke();
            return;
        }

        // When each candidate also has the other's capability, the one with the higher Priority
        // value wins, and a tie goes to the RFID group.
        if (rfidPeripheralGroup.HasCapability<IPeripheralBarcodeInterface>() &&
            barcodePeripheralGroup.HasCapability<IPeripheralRfidInterface>())
        {
            if (rfidPeripheralGroup.Priority >= barcodePeripheralGroup.Priority)
            {
                rfidPeripheralGroup.Active = true;
            }
            else
            {
                barcodePeripheralGroup.Active = true;
            }

            PeripheralGroupsChanged?.Invoke();
            return;
        }

        if (rfidPeripheralGroup.HasCapability<IPeripheralBarcodeInterface>())
        {
            rfidPeripheralGroup.Active = true;
            PeripheralGroupsChanged?.Invoke();
            return;
        }

        if (barcodePeripheralGroup.HasCapability<IPeripheralRfidInterface>())
        {
            barcodePeripheralGroup.Active = true;
            PeripheralGroupsChanged?.Invoke();
            return;
        }

        rfidPeripheralGroup.Active = true;
        barcodePeripheralGroup.Active = true;
        PeripheralGroupsChanged?.Invoke();
    }

    /// <summary>
    /// Asks each connection manager in turn for permissions through the supplied callback. A
    /// failure is logged and the next manager is still asked.
    /// </summary>
    public async Task EnsurePermissions(Func<string, string, Task<bool>> requestPermission)
    {
        foreach (var connectionManager in ConnectionManagers)
        {
            try
            {
                await connectionManager.EnsurePermissions(requestPermission);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in EnsurePermissions for {ConnectionManager}",
                    connectionManager.GetType().Name);
            }
        }
    }

    /// <summary>
    /// Stops the groups that are not marked active. The semaphore wait honours the given token; if
    /// it is cancelled, the method returns without stopping anything and without raising the change
    /// event.
    /// </summary>
    protected async Task StopPeripherals(CancellationToken cancellationToken)
    {
        try
        {
            await semaphoreSlim.WaitAsync(cancellationToken);
        }
        catch (OperationCanceledException e)
        {
            Log.Information(e, "StopPeripherals canceled");
            return;
        }

        try
        {
            // Queued operations are dropped, since they may target peripherals that are about to
            // stop.
            peripheralOperationsQueue.Clear();

            var peripheralGroupsToStop = PeripheralGroups?.Where(p => p.Active != true);
            if (peripheralGroupsToStop != null)
            {
                foreach (var peripheralGroupToStop in peripheralGroupsToStop)
                {
                    await peripheralGroupToStop.Stop();
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception in StopPeripherals");
        }
        finally
        {
            // Released in finally, so an exception while stopping a group cannot leave
            // StartPeripherals blocked.
            semaphoreSlim.Release();
            PeripheralGroupsChanged?.Invoke();
        }
    }

    /// <summary>
    /// Creates and runs a driver for each peripheral in an active group that has no instance yet.
    /// Peripherals that already run are left alone, so calling this again after an attach or detach
    /// only starts the new ones. A peripheral that fails to start is logged, and the rest still
    /// start.
    /// </summary>
    protected async Task StartPeripherals()
    {
        try
        {
            await semaphoreSlim.WaitAsync(RunCancellationToken);
        }
        catch (OperationCanceledException e)
        {
            Log.Information(e, "StartPeripherals canceled while waiting for semaphore");
            return;
        }

        try
        {
            Log.Information("Starting peripherals:");

            // Pending operations are dropped before devices are recreated.
            peripheralOperationsQueue.Clear();

            var peripheralGroupsToStart = PeripheralGroups?.Where(p => p.Active == true).ToList();
            if (peripheralGroupsToStart != null)
            {
                peripheralGroupsToStart.ForEach(a =>
                {
                    Log.Information(
                        "{Description} with serial {Serial} and priority {Priority} over connection {ConnectionType}",
                        a.Description,
                        a.Serial, a.Priority, a.ConnectionType);
                    a.Peripherals.ForEach(p =>
                    {
                        Log.Information("    {Driver} over {TransportType}",
                            p.PeripheralType.Name, p.TransportParameters);
                    });
                });

                foreach (var peripheralGroupToStart in peripheralGroupsToStart)
                {
                    foreach (var peripheral in peripheralGroupToStart.Peripherals)
                    {
                        if (peripheral.PeripheralInstance != null)
                            continue;

                        try
                        {
                            ITransport? transport = null;
                            // A transport is created only when transport parameters exist, and
                            // those parameters are its single constructor argument. Otherwise
                            // transport stays null and the driver receives null.
                            if (peripheral.TransportParameters is { } parameters)
                            {
                                transport = (ITransport)Activator.CreateInstance(
                                    peripheral.TransportParameters.TransportType,
                                    parameters);
                            }

                            // The transport is passed as the driver's single constructor argument.
                            var peripheralInstance = (IPeripheralInterface)Activator.CreateInstance(
                                peripheral.PeripheralType, transport);

                            // Once this is set, the check above skips this peripheral on later
                            // calls, even if a later step in this block throws.
                            peripheral.PeripheralInstance = peripheralInstance;
                            // Runs on each connection state change of this driver. Every exception
                            // is caught inside the handler and logged, and any state other than
                            // Connected is treated as a disconnect.
                            peripheral.PeripheralInstance.OnConnectionStateChange += async connectionState =>
                            {
                                try
                                {
                                    try
                                    {
                                        PeripheralGroupsChanged?.Invoke();
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error(ex, "Error invoking PeripheralGroupsChanged");
                                    }

                                    // On connect: the current settings are queued, the backend
                                    // state is pushed directly, capabilities and RFID metrics are
                                    // recorded, and a GPI state retrieval is queued that reports a
                                    // State action.
                                    if (connectionState == ConnectionStateEnum.Connected)
                                    {
                                        Log.Information("Peripheral {Peripheral} has connected",
                                            peripheral.PeripheralInstance.GetType().Name);

                                        // Queued rather than applied here, so it runs in order
                                        // with other device commands; a duplicate still waiting in
                                        // the queue makes EnqueueOperation drop it.
                                        EnqueueOperation(new ApplySettingsOperation(settings.Settings));

                                        if (peripheral.PeripheralInstance is IPeripheralBackendConnectionStateInterface
                                            backendConnectionStateInterface)
                                        {
                                            await backendConnectionStateInterface.SetBackendConnectionState(
                                                backend.IsConnected);
                                        }

                                        if (peripheral.PeripheralInstance is IPeripheralRfidInterface rfidInstance)
                                        {
                                            if (rfidInstance.RfidCapabilities != null)
                                            {
                                                Log.Information(" +RFID CAPABILITIES:");
                                                PeripheralManager.Log.Information(
                                                    "  MinimumOutputPower: {MinimumOutputPower}dBm",
                                                    rfidInstance.RfidCapabilities.MinimumOutputPowerInDbm);
                                                PeripheralManager.Log.Information(
                                                    "  MaximumOutputPower: {MaximumOutputPower}dBm",
                                                    rfidInstance.RfidCapabilities.MaximumOutputPowerInDbm);
                                                PeripheralManager.Log.Information(
                                                    "  AntennaCount: {AntennaCount}",
                                                    rfidInstance.RfidCapabilities.AntennaCount);
                                                PeripheralManager.Log.Information(
                                                    "  SupportedFrequencyRegulations: {@SupportedFrequencyRegulations}",
                                                    rfidInstance.RfidCapabilities.SupportedFrequencyRegulations);

                                                // The shared capabilities object holds one RFID
                                                // entry, so the RFID peripheral that connects last
                                                // sets it.
                                                capabilities.Rfid = rfidInstance.RfidCapabilities;
                                            }

                                            metrics.RfidMetrics ??= new RfidMetrics();
                                            metrics.RfidMetrics.Connected = true;
                                            metrics.RfidMetrics.Enabled = rfidInstance.RfidEnabled;
                                            var rfidMetrics = metrics.RfidMetrics;
                                            // Replaces any earlier antenna list with the statuses
                                            // the reader reports now.
                                            rfidMetrics.AntennaConnectionStatuses =
                                                await rfidInstance.GetAntennaConnectionStatuses();
                                        }

                                        if (peripheral.PeripheralInstance is IPeripheralGpioInterface gpioInstance)
                                        {
                                            PeripheralManager.Log.Information("+GPIO CAPABILITIES:");
                                            PeripheralManager.Log.Information(
                                                "  GpiCount: {GpiCount}", gpioInstance.GpioCapabilities?.GpiCount);
                                            PeripheralManager.Log.Information(
                                                "  GpoCount: {GpoCount}", gpioInstance.GpioCapabilities?.GpoCount);

                                            capabilities.Gpio = gpioInstance.GpioCapabilities;
                                            // Defaults to false when the peripheral reports no
                                            // GPIO capabilities.
                                            gpiProcessor.ReaderCanBeDirectlyControlledByGpi =
                                                capabilities?.Gpio?.ReaderCanBeDirectlyControlledByGpi ?? false;
                                        }

                                        backend.Capabilities = capabilities;

                                        // Its result becomes a State action that carries the GPI
                                        // states and, when there is an RFID peripheral, the RFID
                                        // enabled flag.
                                        EnqueueOperation(new GpiStateRetrievalOperation());
                                    }
                                    else
                                    {
                                        Log.Information("Peripheral {Peripheral} has disconnected",
                                            peripheral.PeripheralInstance?.GetType().Name);

                                        // A disconnect drops every queued operation, not only
                                        // those for this peripheral.
                                        peripheralOperationsQueue.Clear();
                                        if (peripheral.PeripheralInstance is IPeripheralRfidInterface)
                                        {
                                            // An RFID disconnect while reading is reported as RFID
                                            // disabled under the last start/stop trigger id; then
                                            // the RFID metrics are cleared.
                                            if (metrics.RfidMetrics?.Enabled == true)
                                            {
                                                actionProcessor.WriteAction(new ReadPointAction
                                                {
                                                    Timestamp = DateTime.UtcNow,
                                                    Type = ReadPointActionType.RfidEnabledChange,
                                                    TriggerId = rfidStartStopLastTriggerId,
                                                    RfidEnabled = new RfidEnabledParameters
                                                    {
                                                        Enabled = false,
                                                    },
                                                });
                                            }

                                            metrics.RfidMetrics = null;
                                        }
                                    }
                                }
                                catch (OperationCanceledException ex)
                                {
                                    Log.Information(ex, "OnConnectionStateChange canceled");
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex, "Exception in OnConnectionStateChange");
                                }
                            };

                            var runningPeripheral = peripheral.PeripheralInstance;

                            if (runningPeripheral is IPeripheralHandheldTriggerInterface
                                    peripheralHandheldTriggerInterface)
                            {
                                peripheralHandheldTriggerInterface.OnHandheldTrigger +=
                                    handheldTriggerParameters =>
                                    {
                                        // Handheld trigger changes become actions stamped with the
                                        // current UTC time.
                                        actionProcessor.WriteAction(new ReadPointAction
                                        {
                                            Timestamp = DateTime.UtcNow,
                                            Type = ReadPointActionType.HandheldTriggerChange,
                                            HandheldTrigger = handheldTriggerParameters,
                                        });
                                    };
                            }

                            if (runningPeripheral is IPeripheralRfidInterface peripheralRfidInterface)
                            {
                                // Attached through a named method so that the auto-triggered loop
                                // can detach and re-attach it.
                                peripheralRfidInterface.OnRfidEnabledChanged += OnRfidEnabledChanged;
                                peripheralRfidInterface.OnCannotStartReadingBecauseCharging += (timestamp,
                                    rfidStartReadingResultParameters) =>
                                {
                                    actionProcessor.WriteAction(new ReadPointAction
                                    {
                                        Timestamp = timestamp,
                                        Type = ReadPointActionType.RfidStartReadingResult,
                                        RfidStartReadingResult = rfidStartReadingResultParameters,
                                    });
                                };
                                // Updates the stored status for a known antenna id and reports the
                                // change. An id not seen before is added to the list without
                                // writing an action.
                                peripheralRfidInterface.OnAntennaConnectionStatusChange += newAntennaConnectionStatus =>
                                {
                                    metrics.RfidMetrics ??= new RfidMetrics();
                                    metrics.RfidMetrics.AntennaConnectionStatuses ??= new List<AntennaConnectionStatus>();
                                    var antennaConnectionStatus = metrics.RfidMetrics.AntennaConnectionStatuses
                                        .Find(a => a.Id == newAntennaConnectionStatus.Id);

                                    if (antennaConnectionStatus != null)
                                    {
                                        antennaConnectionStatus.Connected = newAntennaConnectionStatus.Connected;

                                        actionProcessor.WriteAction(new ReadPointAction
                                        {
                                            Type = ReadPointActionType.RfidAntennaConnectionChanged,
                                            RfidAntennaConnectionChangedPort = newAntennaConnectionStatus.Id,
                                            RfidAntennaConnectionChangedNewState =
                                                newAntennaConnectionStatus.Connected,
                                        });
                                    }
                                    else
                                    {
                                        metrics.RfidMetrics.AntennaConnectionStatuses.Add(
                                            newAntennaConnectionStatus);
                                    }
                                };
                                peripheralRfidInterface.OnRfidAccessResult +=
                                    (timestamp, triggerId, rfidAccessResultParameters) =>
                                    {
                                        actionProcessor.WriteAction(new ReadPointAction
                                        {
                                            Timestamp = timestamp,
                                            Type = ReadPointActionType.RfidAccessResult,
                                            TriggerId = triggerId,
                                            RfidAccessResult = rfidAccessResultParameters,
                                        });
                                    };
                                // In AutoTriggered mode, search-phase reads reach the filter only
                                // once full reading is active or when the reader handles
                                // auto-triggering itself; until then, only
                                // OnAutoTriggeredObservations evaluates them. In every other mode,
                                // observations always go to the filter.
                                peripheralRfidInterface.OnObservations += observations =>
                                {
                                    if (settings.Settings?.Rfid?.Mode == Mode.AutoTriggered)
                                    {
                                        if (rfidAutoTriggeredIsActive || peripheralRfidInterface.SupportsAutoTriggeredReading)
                                        {
                                            observationFilter.AddObservations(observations);
                                        }
                                    }
                                    else
                                    {
                                        observationFilter.AddObservations(observations);
                                    }
                                };
                            }

                            if (runningPeripheral is IPeripheralBarcodeInterface barcodeInstance)
                            {
                                // After a failed scan, the configured settings are applied again,
                                // since a barcode trigger may have overridden them for this read.
                                barcodeInstance.OnNoBarcodeRead += () =>
                                {
                                    actionProcessor.WriteAction(new ReadPointAction
                                    {
                                        Timestamp = DateTime.UtcNow,
                                        Type = ReadPointActionType.NoBarcodeRead,
                                    });
                                    barcodeInstance.ApplyAndSetSettings(settings.Settings)
                                        .SafeFireAndForget(ex =>
                                        {
                                            // Cancellations are expected here and are not logged.
                                            if (ex is not OperationCanceledException)
                                                Log.Error(
                                                    ex,
                                                    "Exception in ApplyAndSetSettings for barcodeInstance after OnNoBarcodeRead");
                                        });
                                };
                                // A successful read also restores the configured settings after
                                // the action is written.
                                barcodeInstance.OnBarcodeRead += barcode =>
                                {
                                    actionProcessor.WriteAction(new ReadPointAction
                                    {
                                        Timestamp = DateTime.UtcNow,
                                        Type = ReadPointActionType.BarcodeRead,
                                        Barcode = barcode,
                                    });
                                    barcodeInstance.ApplyAndSetSettings(settings.Settings)
                                        .SafeFireAndForget(ex =>
                                        {
                                            if (ex is not OperationCanceledException)
                                                Log.Error(
                                                    ex,
                                                    "Exception in ApplyAndSetSettings for barcodeInstance after OnBarcodeRead");
                                        });
                                };
                            }

                            if (runningPeripheral is IPeripheralGpioInterface peripheralGpioInterface)
                            {
                                peripheralGpioInterface.OnGpiChange += gpiChange =>
                                {
                                    // The setting is read on each event, so enabling GPI change
                                    // actions takes effect without restarting the peripheral.
                                    if (settings.Settings?.GpioBehaviour?.GpiChangeActionEnabled == true)
                                    {
                                        actionProcessor.WriteAction(new ReadPointAction
                                        {
                                            Timestamp = DateTime.UtcNow,
                                            Type = ReadPointActionType.GpiChange,
                                            Gpi = gpiChange,
                                        });
                                    }
                                };
                            }

                            if (runningPeripheral is IPeripheralFirmwareVersionInterface
                                    peripheralFirmwareVersionInterface)
                            {
                                peripheralFirmwareVersionInterface.OnFirmwareVersionChanged += firmwareVersion =>
                                {
                                    backend.ReaderFirmwareVersion = firmwareVersion;
                                };
                            }

                            if (runningPeripheral is IPeripheralBatteryInterface peripheralBatteryInterface)
                            {
                                // Only the change event is raised; consumers read the battery
                                // state from the peripheral.
                                peripheralBatteryInterface.OnBatteryStatusChanged += () =>
                                {
                                    try
                                    {
                                        PeripheralGroupsChanged?.Invoke();
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error(ex, "Error invoking PeripheralGroupsChanged");
                                    }
                                };
                            }

                            if (runningPeripheral is IPeripheralNtpInterface peripheralNtpInterface)
                            {
                                // NTP results go into metrics; the periodic NtpCheckOperation
                                // prompts the peripheral to report them.
                                peripheralNtpInterface.OnNtpInformationChanged +=
                                    (ntpServers, synchronised) =>
                                    {
                                        metrics.NtpServers = ntpServers;
                                        metrics.NtpSynchronised = synchronised;
                                    };
                            }

                            // Linked to the run token, so cancelling Run cancels every peripheral;
                            // cancelling only this source removes the peripheral from
                            // GetPeripheralInterfaces results.
                            var cancellationTokenSource =
                                CancellationTokenSource.CreateLinkedTokenSource(RunCancellationToken);
                            peripheral.TransportInstance = transport;
                            peripheral.CancellationTokenSource = cancellationTokenSource;
                            // The driver's run task is stored, not awaited, so starting does not
                            // block on a long-running driver.
                            peripheral.PeripheralTask =
                                peripheral.PeripheralInstance.Run(cancellationTokenSource.Token);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Exception in starting peripheral");
                        }
                    }
                }

                Log.Information("Started peripherals");
            }
        }
        catch (OperationCanceledException e)
        {
            Log.Information(e, "Canceled starting peripherals");
        }
        catch (Exception e)
        {
            Log.Error(e, "Error in starting peripherals");
        }
        finally
        {
            // Released even after a failure, so the next start or stop is not blocked.
            semaphoreSlim.Release();
            PeripheralGroupsChanged?.Invoke();
        }
    }

    /// <summary>
    /// Cancels the check and queue loops and stops the auto-trigger timer, then awaits each loop
    /// task, logging any exception. It then stops every known group, active or not, logging
    /// failures per group, and disposes the two token sources last.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        checkLoopCancellationTokenSource?.Cancel();
        rfidOperationsQueueCancellationTokenSource?.Cancel();
        rfidAutoTriggeredActiveTimer.Stop();

        try
        {
            Log.Information("Awaiting NTP Check Loop...");
            await ntpCheckLoopTask;
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception in ntpCheckLoopTask");
        }

        try
        {
            Log.Information("Awaiting Battery Check Loop...");
            await batteryCheckLoopTask;
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception in batteryCheckLoopTask");
        }

        try
        {
            Log.Information("Awaiting Rfid operations Loop...");
            await peripheralOperationsQueueLoop;
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception in RfidOperationsLoop");
        }

        Log.Information("Stopping all active peripherals...");

        foreach (var peripheralGroup in PeripheralGroups ?? new List<PeripheralGroup>())
        {
            try
            {
                await peripheralGroup.Stop();
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in stopping peripheralGroup {PeripheralGroup}",
                    peripheralGroup.Description);
            }
        }

        Log.Information("All active peripherals stopped");

        rfidOperationsQueueCancellationTokenSource?.Dispose();
        checkLoopCancellationTokenSource?.Dispose();
    }

    /// <summary>
    /// Keeps the RFID enabled metric in line with the reader and reports each change, tagged with
    /// the last start/stop trigger id.
    /// </summary>
    private void OnRfidEnabledChanged(DateTime timestamp, RfidEnabledParameters rfidEnabledParameters)
    {
        metrics.RfidMetrics ??= new RfidMetrics();
        metrics.RfidMetrics.Enabled = rfidEnabledParameters.Enabled;
        actionProcessor.WriteAction(new ReadPointAction
        {
            Timestamp = timestamp,
            Type = ReadPointActionType.RfidEnabledChange,
            TriggerId = rfidStartStopLastTriggerId,
            RfidEnabled = rfidEnabledParameters,
        });
    }

    /// <summary>
    /// Drops null operations, and drops an operation when the queue already contains one that
    /// compares equal, unless it is marked DoNotDiscardOnDuplicate. It then drops anything that no
    /// connected peripheral can handle. For example, if an equal NtpCheckOperation is still
    /// waiting, a new one from the five-minute loop is discarded.
    /// </summary>
    private void EnqueueOperation(PeripheralOperation? operation)
    {
        if (operation == null)
            return;

        if (!peripheralOperationsQueue.Contains(operation) || operation.DoNotDiscardOnDuplicate)
        {
            if (ShouldEnqueueOperation(operation))
            {
                peripheralOperationsQueue.Enqueue(operation);
                Log.Information("Operation enqueued, new list: {Queue}",
                    peripheralOperationsQueue.ToString());
            }
        }
    }

    /// <summary>
    /// Maps the operation type to the driver interface it needs. The operation is accepted when at
    /// least one active, non-cancelled peripheral implements that interface and reports Connected.
    /// For example, SoundPlay with only an RFID reader connected is rejected. ApplySettings maps to
    /// null and is always accepted. An unmapped type throws ArgumentOutOfRangeException back to the
    /// caller of EnqueueOperation.
    /// </summary>
    private bool ShouldEnqueueOperation(PeripheralOperation peripheralOperation)
    {
        var type = peripheralOperation.PeripheralOperationType;

        Type? interfaceType = type switch
        {
            PeripheralOperationType.RfidStartReading => typeof(IPeripheralRfidInterface),
            PeripheralOperationType.RfidStopReading => typeof(IPeripheralRfidInterface),
            PeripheralOperationType.RfidAccess => typeof(IPeripheralRfidInterface),
            PeripheralOperationType.RfidStartReadingWithAutomaticStop => typeof(IPeripheralRfidInterface),
            PeripheralOperationType.Reboot => typeof(IPeripheralRebootInterface),
            PeripheralOperationType.GpiRetrieval => typeof(IPeripheralGpioInterface),
            PeripheralOperationType.GpoChange => typeof(IPeripheralGpioInterface),
            PeripheralOperationType.FirmwareUpdate => typeof(IPeripheralUpdateDeviceFirmwareInterface),
            PeripheralOperationType.NtpCheck => typeof(IPeripheralNtpInterface),
            PeripheralOperationType.BatteryCheck => typeof(IPeripheralBatteryInterface),
            PeripheralOperationType.BackendConnectionStateChange => typeof(IPeripheralBackendConnectionStateInterface),
            PeripheralOperationType.BarcodeStartReading => typeof(IPeripheralBarcodeInterface),
            PeripheralOperationType.SoundPlay => typeof(IPeripheralSoundInterface),
            PeripheralOperationType.RotateAntennas => typeof(IPeripheralAntennaRotationInterface),
            PeripheralOperationType.ApplySettings => null,
            _ => throw new ArgumentOutOfRangeException(type.ToString()),
        };

        // Since ApplySettings is the only type that maps to null, the fallback comparison is true
        // exactly for that type.
        return interfaceType != null
            ? GetPeripheralInterfaces().Exists(p =>
                p.GetType().GetInterfaces().Contains(interfaceType) && p.ConnectionState.Equals(
                    ConnectionStateEnum.Connected))
            : peripheralOperation.PeripheralOperationType == PeripheralOperationType.ApplySettings;
    }

    /// <summary>
    /// Processes one operation at a time until cancelled. The auto-triggered search is stopped
    /// before each operation and restarted after it when the mode is AutoTriggered, so search
    /// cycling never overlaps a queued command. An exception in one iteration is logged and the
    /// loop goes on with the next operation.
    /// </summary>
    private async Task RfidOperationsReaderLoop(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Waits for the next operation; a null result is skipped.
                var operation = await peripheralOperationsQueue.PopAsync(cancellationToken);

                if (operation == null)
                    continue;

                // Awaited, so the search loop has finished and the configured settings are
                // restored before the operation touches the readers.
                await StopRfidAutoTriggeredLoop();

                var operationStopWatch = Stopwatch.StartNew();

                // AssumedTimeout is in milliseconds. For example, an operation with 3000 whose
                // task is still running after three seconds cancels the linked token, and WhenAny
                // returns through the delay task.
                using var timeoutCancellationTokenSource = new CancellationTokenSource(
                    TimeSpan.FromMilliseconds(operation.AssumedTimeout));
                using var linkedCancellationTokenSource =
                    CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCancellationTokenSource.Token);

                var performOperation = operation.PeripheralOperationType switch
                {
                    PeripheralOperationType.RfidStartReading =>
                        PerformRfidStartReadingOperation(
                            ((RfidStartReadingOperation)operation).RfidTriggerParameters),
                    PeripheralOperationType.RfidStopReading => PerformRfidStopReadingOperation(),
                    PeripheralOperationType.ApplySettings =>
                        PerformApplySettingsOperation(((ApplySettingsOperation)operation).Settings),
                    PeripheralOperationType.BackendConnectionStateChange =>
                        PerformBackendConnectionStateChangeOperation(
                            ((BackendConnectionStateChangeOperation)operation).Connected),
                    PeripheralOperationType.RfidAccess =>
                        PerformRfidAccessOperation(((RfidAccessOperation)operation).ReadPointTrigger),
                    PeripheralOperationType.RfidStartReadingWithAutomaticStop =>
                        PerformAutomaticStopReadingOperation(((AutomaticStopOperation)operation).ReadPointTrigger
                            .Rfid!),
                    PeripheralOperationType.BarcodeStartReading =>
                        PerformBarcodeStartReadingOperation(
                            ((BarcodeStartReadingOperation)operation).ReadPointTrigger.Barcode!),
                    PeripheralOperationType.SoundPlay =>
                        PerformSoundPlayOperation(((SoundPlayOperation)operation).ReadPointTrigger.Sound!),
                    PeripheralOperationType.GpoChange =>
                        PerformGpoChangeOperation(((GpoChangeOperation)operation).ReadPointTrigger.Gpo!),
                    PeripheralOperationType.FirmwareUpdate => PerformFirmwareUpdateOperation(
                        ((FirmwareUpdateOperation)operation).ReadPointTrigger.UpdateDeviceFirmware!),
                    PeripheralOperationType.Reboot => PerformRebootOperation(),
                    PeripheralOperationType.BatteryCheck => PerformBatteryCheck(),
                    PeripheralOperationType.NtpCheck => PerformNtpCheckOperation(),
                    PeripheralOperationType.GpiRetrieval => PerformGpiRetrievalOperation(),
                    PeripheralOperationType.RotateAntennas => PerformRotateAntennaOperation(
                        ((RotateAntennasOperation)operation).RotateAntennaParameters),
                    _ => null,
                };

                if (performOperation != null)
                {
                    // WhenAny neither throws for a faulted operation nor for the cancelled delay.
                    // An operation still running after the timeout keeps running in the
                    // background, and the loop moves on.
                    await Task.WhenAny(
                        performOperation,
                        Task.Delay(Timeout.InfiniteTimeSpan, linkedCancellationTokenSource.Token));

                    operationStopWatch.Stop();

                    // The linked token is cancelled by either the timeout or loop cancellation. In
                    // that case the operation is logged as timed out, and every active peripheral,
                    // not only those the operation used, is told to disconnect without waiting for
                    // it.
                    if (linkedCancellationTokenSource.IsCancellationRequested)
                    {
                        Log.Error(
                            "Operation {Operation} timed-out in {Time} milliseconds, new queue {Queue}:",
                            operation,
                            operationStopWatch.ElapsedMilliseconds, peripheralOperationsQueue.ToString());

                        var peripheralInterfaces = GetPeripheralInterfaces();
                        foreach (var peripheralInterface in peripheralInterfaces)
                        {
                            peripheralInterface.Disconnect().SafeFireAndForget(ex =>
                            {
                                Log.Error(ex, "Exception in disconnecting peripheral");
                            });
                        }
                    }
                    else if (cancellationToken.IsCancellationRequested)
                    {
                        Log.Information("Operation {Operation} canceled, reader is shutting down", operation);
                    }
                    else
                    {
                        Log.Information(
                            "Operation {Operation} processed in {Time} milliseconds (Timeout: {Timeout}), new queue {Queue}:",
                            operation,
                            operationStopWatch.ElapsedMilliseconds, operation.AssumedTimeout,
                            peripheralOperationsQueue.ToString());
                    }
                }
                else
                {
                    // Reached for any type that has no case in the switch above.
                    Log.Warning("Operation {Operation} not supported", operation.PeripheralOperationType);
                }

                // StartRfidAutoTriggeredLoop checks the mode and reader support again itself, and
                // does nothing if the loop is already running.
                if (settings?.Settings?.Rfid?.Mode == Mode.AutoTriggered)
                {
                    StartRfidAutoTriggeredLoop();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in processing Peripheral Operation");
            }
        }
    }

    /// <summary>
    /// Handles each barcode peripheral in turn: when trigger parameters are given, it applies those
    /// overrides and then triggers a read. A failed read disconnects that peripheral. An exception
    /// from applying the overrides is outside the try, so it ends the operation for the remaining
    /// peripherals.
    /// </summary>
    private async Task PerformBarcodeStartReadingOperation(BarcodeTriggerParameters barcodeParameters)
    {
        var peripheralInstances =
            GetPeripheralInterfacesOfType<IPeripheralBarcodeInterface>();

        // Only logged; the loop below simply has nothing to do.
        if (peripheralInstances.Count == 0)
        {
            Log.Information("No peripherals available for BarcodeRead");
        }

        foreach (var peripheral in peripheralInstances)
        {
            if (barcodeParameters != null)
            {
                var newSettings = settings.OverrideWithBarcodeTriggerParameters(barcodeParameters);
                await peripheral.ApplyAndSetSettings(newSettings);
            }

            try
            {
                await peripheral.BarcodeRead();
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in BarcodeRead");
                await peripheral.Disconnect();
            }
        }
    }

    /// <summary>
    /// Applies settings to every active peripheral that has a driver instance, including those
    /// whose token source is cancelled or that are not connected. A peripheral that fails is
    /// disconnected, and the others still receive the settings.
    /// </summary>
    private async Task PerformApplySettingsOperation(SettingsRoot? newSettings)
    {
        var peripheralInterfaces = ActivePeripherals.Where(p => p.PeripheralInstance != null)
                                                    .Select(peripheral => peripheral.PeripheralInstance)
                                                    .ToList();
        foreach (var peripheral in peripheralInterfaces)
        {
            try
            {
                await peripheral.SetNewSettings(newSettings);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in ApplySettings operation");
                await peripheral.Disconnect();
            }
        }
    }

    /// <summary>
    /// Starts all RFID readers in parallel. Trigger overrides are applied first and set
    /// rfidSettingsOverwritten, so a later stop restores the configured settings. A reader that
    /// fails is disconnected without affecting the others.
    /// </summary>
    private async Task PerformRfidStartReadingOperation(
        RfidTriggerParameters? rfidTriggerParameters = null)
    {
        var rfidInstances = GetPeripheralInterfacesOfType<IPeripheralRfidInterface>();

        if (rfidInstances.Count > 0)
        {
            await Task.WhenAll(rfidInstances.Select(peripheral => Task.Run(async () =>
            {
                try
                {
                    if (rfidTriggerParameters != null)
                    {
                        var newSettings =
                            settings.OverrideWithRfidTriggerParameters(rfidTriggerParameters);
                        await peripheral.SetNewSettings(newSettings);
                        rfidSettingsOverwritten = true;
                    }

                    await peripheral.RfidStartReading();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Exception in RfidStartReading");
                    await peripheral.Disconnect();
                }
            })));
        }
        else
        {
            Log.Information("No peripherals available for RfidStartReading");
        }
    }

    /// <summary>
    /// Stops the RFID readers one at a time. Any pending automatic stop for a reader is cancelled
    /// first. After stopping, the configured settings are re-applied if a trigger had overridden
    /// them. A reader that fails is disconnected.
    /// </summary>
    private async Task PerformRfidStopReadingOperation()
    {
        var rfidInstances = GetPeripheralInterfacesOfType<IPeripheralRfidInterface>();

        if (rfidInstances.Count == 0)
        {
            Log.Information("No peripherals available for RfidStopReading");
            return;
        }

        foreach (var peripheral in rfidInstances)
        {
            // Cancelling the source wakes AutomaticallyStop, whose cancellation path also calls
            // RfidStopReading for this reader.
            if (rfidAutomaticallyStopCancellationTokenSources.TryRemove(peripheral,
                    out var cancellationTokenSource))
            {
                cancellationTokenSource?.Cancel();
                cancellationTokenSource?.Dispose();
            }

            try
            {
                await peripheral.RfidStopReading();
                if (rfidSettingsOverwritten)
                {
                    await peripheral.ApplyAndSetSettings(settings.Settings);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in RfidStopReading");
                await peripheral.Disconnect();
            }

            rfidSettingsOverwritten = false;
        }
    }

    /// <summary>
    /// Runs a short, bounded read on each RFID reader in turn. A local handler records when the
    /// reader enables. When it disables, the handler writes a summary, restores settings if they
    /// were overridden and ends the wait. Readers without native automatic stop are stopped after
    /// 500 ms. If no disable event arrives within two seconds, the reader is stopped directly and
    /// the state is cleared.
    /// </summary>
    private async Task PerformAutomaticStopReadingOperation(RfidTriggerParameters rfidTriggerParameters)
    {
        var rfidPeripherals =
            GetPeripheralInterfacesOfType<IPeripheralRfidInterface>();
        var settingsRoot = settings.OverrideWithRfidTriggerParameters(rfidTriggerParameters);

        foreach (var rfidPeripheral in rfidPeripherals)
        {
            // Settings are changed only when the trigger sets output power or memory inclusion, or
            // when the reader stops by itself.
            var overrideNecessary = rfidTriggerParameters.OutputPower != null ||
                                    rfidTriggerParameters.IncludeTidMemory != null ||
                                    rfidTriggerParameters.IncludeUserMemory != null ||
                                    rfidTriggerParameters.IncludeReservedMemory != null ||
                                    rfidPeripheral.SupportsAutomaticStop;

            var automaticStopCancellationTokenSource = new CancellationTokenSource();

            // Example: a reader without automatic stop enables at t0, so the handler stores t0.
            // AutomaticallyStop stops it near t0+500 ms, and the disable event then produces a
            // summary for [t0, t0+500 ms] and cancels the two-second wait early.
            void RfidPeripheralOnOnRfidEnabledChanged(DateTime timestamp,
                RfidEnabledParameters rfidEnabledParameters)
            {
                // A disable event seen before any enable does not match here, so it falls through
                // and its timestamp is stored as the start.
                if (!rfidEnabledParameters.Enabled && rfidAutomaticallyStopStarted.HasValue)
                {
                    observationFilter.CreateRfidSummary(rfidAutomaticallyStopStarted.Value, timestamp,
                        rfidStartStopLastTriggerId);

                    if (overrideNecessary)
                    {
                        rfidPeripheral.ApplyAndSetSettings(settings.Settings)
                            .SafeFireAndForget(ex =>
                            {
                                if (ex is not OperationCanceledException)
                                    Log.Error(ex, "Exception in ApplyAndSetSettings for rfidInstance");
                            });
                    }

                    rfidStartStopLastTriggerId = null;
                    rfidAutomaticallyStopStarted = null;
                    automaticStopCancellationTokenSource.Cancel();
                    // The handler detaches itself, so later enable changes on this reader no
                    // longer affect the summary state.
                    rfidPeripheral.OnRfidEnabledChanged -= RfidPeripheralOnOnRfidEnabledChanged;
                    return;
                }

                rfidAutomaticallyStopStarted = timestamp;
            }

            try
            {
                if (overrideNecessary)
                {
                    await rfidPeripheral.SetNewSettings(settingsRoot);
                }

                rfidPeripheral.OnRfidEnabledChanged += RfidPeripheralOnOnRfidEnabledChanged;

                await rfidPeripheral.RfidStartReading();

                if (!rfidPeripheral.SupportsAutomaticStop)
                {
                    var cancellationTokenSource = new CancellationTokenSource();

                    // Both the normal 500 ms expiry and early cancellation by a stop operation end
                    // in RfidStopReading. The finally removes this reader's entry from the map.
                    async Task AutomaticallyStop()
                    {
                        try
                        {
                            await Task.Delay(RfidAutomaticallyStopDefaultTimeout,
                                cancellationTokenSource.Token);
                            await rfidPeripheral.RfidStopReading();
                        }
                        catch (OperationCanceledException)
                        {
                            await rfidPeripheral.RfidStopReading();
                        }
                        finally
                        {
                            if (rfidAutomaticallyStopCancellationTokenSources.TryRemove(rfidPeripheral,
                                    out var oldCancellationTokenSource))
                            {
                                oldCancellationTokenSource?.Cancel();
                                oldCancellationTokenSource?.Dispose();
                            }
                        }
                    }

                    // If an entry for this reader is still present, TryAdd keeps the existing one
                    // and this source is not registered, so a stop operation would cancel the
                    // older source instead.
                    rfidAutomaticallyStopCancellationTokenSources.TryAdd(rfidPeripheral, cancellationTokenSource);

                    AutomaticallyStop().SafeFireAndForget(ex =>
                    {
                        Log.Error(ex, "Exception in AutomaticallyStop");
                    });
                }

                // The continuation absorbs cancellation, so the wait ends either after two seconds
                // or as soon as the handler cancels, without throwing.
                await Task.Delay(2000, automaticStopCancellationTokenSource.Token)
                    .ContinueWith(_ => { }, CancellationToken.None);

                if (!automaticStopCancellationTokenSource.IsCancellationRequested)
                {
                    rfidPeripheral.OnRfidEnabledChanged -= RfidPeripheralOnOnRfidEnabledChanged;

                    Log.Warning("The PerformAutomaticStopReadingOperation did not manage to complete in time");
                    await rfidPeripheral.RfidStopReading();

                    rfidStartStopLastTriggerId = null;
                    rfidAutomaticallyStopStarted = null;
                }

                // Disposed once the wait is over and the handler is detached, so a disabled event
                // raised after the stop still ends the wait.
                automaticStopCancellationTokenSource.Dispose();
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in RfidStartReading");
                await rfidPeripheral.Disconnect();
            }
        }
    }

    /// <summary>
    /// Before any reader is touched, convenient write forms are turned into custom memory writes. A
    /// hexadecimal EPC becomes an EPC-bank write at word 1, a kill password becomes a reserved-bank
    /// write at word 0, and an access password a reserved-bank write at word 2. At most one of
    /// these is converted per call, in that order. The parameter object is changed in place, and
    /// each reader then receives the same object.
    /// </summary>
    private async Task PerformRfidAccessOperation(ReadPointTrigger trigger)
    {
        var rfidInstances = GetPeripheralInterfacesOfType<IPeripheralRfidInterface>();

        if (rfidInstances.Count > 0)
        {
            var rfidAccessParameters = trigger.RfidAccess!;
            if (rfidAccessParameters.Write != null)
            {
                // When an EPC object is present but has no hexadecimal value, nothing is
                // converted, and the password branches are not considered.
                if (rfidAccessParameters.Write.Epc != null)
                {
                    var epc = rfidAccessParameters.Write.Epc;

                    if (epc.Hexadecimal != null)
                    {
                        rfidAccessParameters.Write.Custom = new CustomWriteParameters
                        {
                            MemoryBank = MemoryBank.Epc,
                            WordPointer = 1,
                            Data = epc.GetEpcMemoryBankFromWordOne(),
                        };
                        rfidAccessParameters.Write.Epc = null;
                    }
                }
                else if (!string.IsNullOrEmpty(rfidAccessParameters.Write.KillPassword))
                {
                    rfidAccessParameters.Write.Custom = new CustomWriteParameters
                    {
                        MemoryBank = MemoryBank.Reserved,
                        WordPointer = 0,
                        Data = rfidAccessParameters.Write.KillPassword,
                    };
                    rfidAccessParameters.Write.KillPassword = null;
                }
                else if (!string.IsNullOrEmpty(rfidAccessParameters.Write.AccessPassword))
                {
                    rfidAccessParameters.Write.Custom = new CustomWriteParameters
                    {
                        MemoryBank = MemoryBank.Reserved,
                        WordPointer = 2,
                        Data = rfidAccessParameters.Write.AccessPassword,
                    };
                    rfidAccessParameters.Write.AccessPassword = null;
                }
            }

            // For each reader: note whether it was reading, stop it, run the access, restore the
            // configured settings, then possibly resume. A failure at any step disconnects that
            // reader.
            foreach (var peripheral in rfidInstances)
            {
                try
                {
                    // Read before the stop, which may change it.
                    var wasEnabled = peripheral.RfidEnabled;
                    await peripheral.RfidStopReading();

                    await peripheral.RfidAccess(trigger.StoredIdAsString, rfidAccessParameters);

                    await peripheral.ApplyAndSetSettings(settings.Settings);

                    // Reading resumes in continuous mode regardless, or otherwise only if it was
                    // running before the access.
                    if (settings?.Settings?.Rfid?.Mode == Mode.Continuous || wasEnabled)
                        await peripheral.RfidStartReading();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Exception in RfidAccess");
                    await peripheral.Disconnect();
                }
            }
        }
        else
        {
            Log.Information("No peripherals available for RfidAccess");
        }
    }

    /// <summary>
    /// Plays the sound on every sound-capable peripheral. A failure disconnects that peripheral,
    /// and the others still play.
    /// </summary>
    private async Task PerformSoundPlayOperation(SoundParameters soundPlayParameters)
    {
        var peripheralInstances = GetPeripheralInterfacesOfType<IPeripheralSoundInterface>();

        if (peripheralInstances.Count == 0)
        {
            Log.Information("No peripherals available for SoundPlay");
        }

        foreach (var peripheral in peripheralInstances)
        {
            try
            {
                await peripheral.SoundPlay(soundPlayParameters);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in SoundPlay");
                await peripheral.Disconnect();
            }
        }
    }

    /// <summary>
    /// A null GPO list is rejected before any peripheral is looked up. Otherwise every GPIO
    /// peripheral receives the list, and a failure disconnects that peripheral.
    /// </summary>
    private async Task PerformGpoChangeOperation(List<GpioState>? gpoParameters)
    {
        if (gpoParameters == null)
        {
            Log.Information("'Gpo' should not be null when changing GPO status");
            return;
        }

        var peripheralInstances = GetPeripheralInterfacesOfType<IPeripheralGpioInterface>();

        if (peripheralInstances.Count == 0)
        {
            Log.Information("No peripherals available for GpoChange");
        }

        foreach (var peripheral in peripheralInstances)
        {
            try
            {
                await peripheral.GpoChange(gpoParameters);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in GpoChange");
                await peripheral.Disconnect();
            }
        }
    }

    /// <summary>
    /// Returns early when no peripheral supports firmware updates. Otherwise each one is updated in
    /// turn, and a failure disconnects it.
    /// </summary>
    private async Task PerformFirmwareUpdateOperation(
        UpdateDeviceFirmwareParameters firmwareUpdateParameters)
    {
        var peripheralInstances =
            GetPeripheralInterfacesOfType<IPeripheralUpdateDeviceFirmwareInterface>();

        if (peripheralInstances.Count == 0)
        {
            Log.Information("No peripherals available for UpdateDeviceFirmware");
            return;
        }

        foreach (var peripheral in peripheralInstances)
        {
            try
            {
                await peripheral.UpdateDeviceFirmware(firmwareUpdateParameters);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in UpdateDeviceFirmware");
                await peripheral.Disconnect();
            }
        }
    }

    /// <summary>
    /// Reboots every peripheral that supports it. A failure disconnects that peripheral, and the
    /// others are still rebooted.
    /// </summary>
    private async Task PerformRebootOperation()
    {
        var peripheralInstances = GetPeripheralInterfacesOfType<IPeripheralRebootInterface>();

        if (peripheralInstances.Count == 0)
        {
            Log.Information("No peripherals available for Reboot");
        }

        foreach (var peripheral in peripheralInstances)
        {
            try
            {
                await peripheral.Reboot();
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in Reboot");
                await peripheral.Disconnect();
            }
        }
    }

    /// <summary>
    /// Only the first active battery-capable peripheral is checked. Unlike most operations here, a
    /// failure is logged at information level and does not disconnect it.
    /// </summary>
    private async Task PerformBatteryCheck()
    {
        var peripheral =
            ActivePeripherals.Find(a => a.PeripheralInstance is IPeripheralBatteryInterface);

        if (peripheral != null)
        {
            try
            {
                if (peripheral.PeripheralInstance is IPeripheralBatteryInterface batteryInterface)
                    await batteryInterface.BatteryCheck();
            }
            catch (Exception e)
            {
                Log.Information(e, "Exception in BatteryCheck");
            }
        }
    }

    /// <summary>
    /// Same pattern as PerformBatteryCheck: only the first NTP-capable peripheral is checked, and a
    /// failure is only logged.
    /// </summary>
    private async Task PerformNtpCheckOperation()
    {
        var peripheral =
            ActivePeripherals.Find(a => a.PeripheralInstance is IPeripheralNtpInterface);

        if (peripheral != null)
        {
            try
            {
                if (peripheral.PeripheralInstance is IPeripheralNtpInterface ntpInterface)
                    await ntpInterface.NtpSynchronisedCheck();
            }
            catch (Exception e)
            {
                Log.Information(e, "Exception in NtpSynchronisedCheck");
            }
        }
    }

    /// <summary>
    /// Builds one State action. The RFID enabled flag is included only when an active RFID
    /// peripheral exists, and it is taken from metrics, which gives false after metrics were
    /// cleared. GPI states come from the first GPIO peripheral. The action is written even without
    /// a GPIO peripheral, with Gpi left unset. If reading the states fails, no action is written
    /// and that peripheral is disconnected.
    /// </summary>
    private async Task PerformGpiRetrievalOperation()
    {
        var readPointAction = new ReadPointAction
        {
            Timestamp = DateTime.UtcNow,
            Type = ReadPointActionType.State,
        };

        if (ActivePeripherals.Exists(a => a.PeripheralInstance is IPeripheralRfidInterface))
        {
            readPointAction.RfidEnabled = new RfidEnabledParameters
            {
                Enabled = metrics.RfidMetrics?.Enabled ?? false,
            };
        }

        var peripheralGpioInterface =
            (IPeripheralGpioInterface?)ActivePeripherals.Find(a => a.PeripheralInstance is IPeripheralGpioInterface)
                ?.PeripheralInstance;

        try
        {
            if (peripheralGpioInterface != null)
            {
                readPointAction.Gpi = await peripheralGpioInterface.GetCurrentGpiStateList();
            }

            actionProcessor.WriteAction(readPointAction);
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception in obtaining GPI state");
            if (peripheralGpioInterface != null)
            {
                await peripheralGpioInterface.Disconnect();
            }
        }
    }

    /// <summary>
    /// Rotates the antennas only on the first active peripheral that supports rotation; a failure
    /// is logged at information level without disconnecting.
    /// </summary>
    private async Task PerformRotateAntennaOperation(RotateAntennaParameters rotateAntennaParameters)
    {
        var peripheral =
            ActivePeripherals.Find(a => a.PeripheralInstance is IPeripheralAntennaRotationInterface);

        if (peripheral != null)
        {
            try
            {
                if (peripheral.PeripheralInstance is IPeripheralAntennaRotationInterface antennaInterface)
                    await antennaInterface.RotateAntennas(rotateAntennaParameters.AntennaRotationDegrees,
                        rotateAntennaParameters.AntennaRotationDirection);
            }
            catch (Exception e)
            {
                Log.Information(e, "Exception in RotateAntenna");
            }
        }
    }

    /// <summary>
    /// Tells each active peripheral that supports it whether the backend is connected, one at a
    /// time. There is no catch here, so an exception ends the operation for the peripherals that
    /// come later.
    /// </summary>
    private async Task PerformBackendConnectionStateChangeOperation(bool connected)
    {
        var peripheralInstances =
            ActivePeripherals?.Where(a => a.PeripheralInstance is IPeripheralBackendConnectionStateInterface)
                              .Select(a => a.PeripheralInstance as IPeripheralBackendConnectionStateInterface);

        if (peripheralInstances == null) return;

        foreach (var peripheral in peripheralInstances)
        {
            if (peripheral != null)
                await peripheral.SetBackendConnectionState(connected);
        }
    }

    /// <summary>
    /// Does nothing unless the mode is AutoTriggered and at least one active RFID reader lacks
    /// native auto-triggered reading; All returns true on an empty list, so with no RFID readers
    /// nothing starts either. Otherwise it detaches OnRfidEnabledChanged, so search-phase starts
    /// and stops produce no RfidEnabledChange actions. It also attaches the strong-tag detector and
    /// launches the loop without awaiting it.
    /// </summary>
    private void StartRfidAutoTriggeredLoop()
    {
        if (settings?.Settings?.Rfid?.Mode != Mode.AutoTriggered ||
            GetPeripheralInterfacesOfType<IPeripheralRfidInterface>().All(rfidInstance =>
                rfidInstance.SupportsAutoTriggeredReading))
            return;

        if (IsAutoTriggeredLoopRunning)
        {
            Log.Warning("RfidAutoTriggeredLoop already running, returning...");
            return;
        }

        // The previous source was cancelled when the last loop stopped, and it is disposed before
        // being replaced.
        rfidAutoTriggeredLoopCancellationTokenSource?.Dispose();
        rfidAutoTriggeredLoopCancellationTokenSource = new CancellationTokenSource();

        foreach (var instance in GetPeripheralInterfacesOfType<IPeripheralRfidInterface>())
        {
            instance.OnRfidEnabledChanged -= OnRfidEnabledChanged;
            instance.OnObservations += OnAutoTriggeredObservations;
        }

        rfidAutoTriggeredLoopTask = AutoTriggeredTagSearchingLoop();
    }

    /// <summary>
    /// Called before every queued operation, and does nothing unless the loop is running. It ends
    /// full reading, cancels the loop, stops the timer and waits for the loop to finish, so no
    /// search start or stop can follow. Then it restores the configured settings on each reader,
    /// re-attaches the enabled-change handler and detaches the strong-tag detector.
    /// </summary>
    private async Task StopRfidAutoTriggeredLoop()
    {
        if (!IsAutoTriggeredLoopRunning) return;
        rfidAutoTriggeredIsActive = false;
        rfidAutoTriggeredLoopCancellationTokenSource?.Cancel();
        rfidAutoTriggeredActiveTimer.Enabled = false;
        rfidAutoTriggeredActiveTimer.Stop();

        if (rfidAutoTriggeredLoopTask != null)
        {
            await rfidAutoTriggeredLoopTask;
        }

        foreach (var rfidInstance in GetPeripheralInterfacesOfType<IPeripheralRfidInterface>())
        {
            await rfidInstance.SetNewSettings(settings?.Settings);

            rfidInstance.OnRfidEnabledChanged -= OnRfidEnabledChanged;
            // Removing before adding keeps the handler attached exactly once, whether or not the
            // loop had detached it.
            rfidInstance.OnRfidEnabledChanged += OnRfidEnabledChanged;

            rfidInstance.OnObservations -= OnAutoTriggeredObservations;
        }
    }

    /// <summary>
    /// With true and not yet active, it marks full reading, applies the configured settings, starts
    /// every reader, reports RFID enabled and arms the inactivity timer. With true while already
    /// active, it only restarts the timer. With false, it stops the timer, reports RFID disabled
    /// and switches the readers back to search settings at reduced power.
    /// </summary>
    private async Task SetRfidAutoTriggeredActiveReading(bool enabled)
    {
        if (enabled)
        {
            if (!rfidAutoTriggeredIsActive)
            {
                Log.Information("Starting AutoTrigger timer");

                rfidAutoTriggeredIsActive = true;
                // Stopping the timer before the readers are restarted keeps it from ending full
                // reading while the start is still in progress.
                rfidAutoTriggeredActiveTimer.Enabled = false;
                rfidAutoTriggeredActiveTimer.Stop();
                foreach (var rfidInstance in GetPeripheralInterfacesOfType<IPeripheralRfidInterface>())
                {
                    await rfidInstance.SetNewSettings(settings?.Settings);
                    await rfidInstance.RfidStartReading();
                }

                HandleAutoTriggerMetrics(true);
                // Interval is in milliseconds and defaults to 200 when RfidTagTimeout is not set;
                // the search loop uses 1000 as its own default for the same setting.
                rfidAutoTriggeredActiveTimer.Interval = settings?.Settings?.Rfid?.AutoTriggeredMode?.RfidTagTimeout ??
                                                        200d;
                rfidAutoTriggeredActiveTimer.Enabled = true;
                rfidAutoTriggeredActiveTimer.Start();
            }
            else
            {
                // Stop followed by Start resets the countdown, so each strong tag extends full
                // reading by one full interval.
                rfidAutoTriggeredActiveTimer.Enabled = false;
                rfidAutoTriggeredActiveTimer.Stop();
                rfidAutoTriggeredActiveTimer.Enabled = true;
                rfidAutoTriggeredActiveTimer.Start();
            }
        }
        else
        {
            Log.Information("Stopping AutoTrigger timer");

            rfidAutoTriggeredActiveTimer.Enabled = false;
            rfidAutoTriggeredActiveTimer.Stop();

            HandleAutoTriggerMetrics(false);

            //set reading settings to search mode
            foreach (var rfidInstance in GetPeripheralInterfacesOfType<IPeripheralRfidInterface>())
            {
                // The search phase runs with RfidReadingOutputPower, or 12 when that setting is
                // not given, instead of the configured output power.
                var newSettings =
                    settings?.OverrideWithRfidTriggerParameters(new RfidTriggerParameters
                    {
                        OutputPower = settings?.Settings?.Rfid?.AutoTriggeredMode?.RfidReadingOutputPower ??
                                      (decimal)12,
                    });
                await rfidInstance.SetNewSettings(newSettings);
            }

            // Cleared only after the search settings are applied, so OnObservations keeps
            // forwarding tags until the readers are back in search mode.
            rfidAutoTriggeredIsActive = false;
        }
    }

    /// <summary>
    /// Any single observation at or above the RSSI threshold starts or extends full reading; the
    /// threshold defaults to -45. For example, with a threshold of -45, a batch with -60 and -40
    /// qualifies, while a batch holding only -50 is ignored.
    /// </summary>
    private async void OnAutoTriggeredObservations(List<ReadPointObservation> observations)
    {
        var rssiThreshold = settings?.Settings?.Rfid?.AutoTriggeredMode?.RfidReadingDetectionThreshold ?? -45;
        if (observations.Any(o => o.Rssi >= rssiThreshold))
        {
            await SetRfidAutoTriggeredActiveReading(true);
        }
    }

    /// <summary>
    /// Settings are read once when the loop starts, so a change takes effect at the next restart,
    /// which happens around every queued operation, ApplySettings included. While full reading is
    /// active, the loop only sleeps and leaves stopping to the timer. Otherwise each cycle waits
    /// the off time, starts every reader, waits the on time and stops them again.
    /// </summary>
    private async Task AutoTriggeredTagSearchingLoop()
    {
        var dutyCycle = settings?.Settings?.Rfid?.AutoTriggeredMode?.RfidReadingDutyCycle ?? 50;
        var cyclePeriod = settings?.Settings?.Rfid?.AutoTriggeredMode?.RfidReadingCyclePeriod ?? 1000;
        var readingTagTimeout = settings?.Settings?.Rfid?.AutoTriggeredMode?.RfidTagTimeout ?? 1000;

        // Example: a duty cycle of 20 with a 1000 ms period gives 200 ms on and 800 ms off; the
        // defaults of 50 and 1000 give 500 ms each. The off phase comes first, so the first search
        // read starts after timeOffMs.
        var timeOnMs = cyclePeriod * (dutyCycle / 100.0);
        var timeOffMs = cyclePeriod * ((100.0 - dutyCycle) / 100.0);

        // The field is read on each pass, which is sound because StartRfidAutoTriggeredLoop
        // replaces it only when no loop is running.
        while (!rfidAutoTriggeredLoopCancellationTokenSource.IsCancellationRequested)
        {
            if (rfidAutoTriggeredIsActive)
            {
                try
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(readingTagTimeout),
                        rfidAutoTriggeredLoopCancellationTokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                    // Task.Delay reports cancellation as TaskCanceledException, which ends the
                    // loop.
                    break;
                }
            }
            else
            {
                try
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(timeOffMs),
                        rfidAutoTriggeredLoopCancellationTokenSource.Token);
                    foreach (var rfidInstance in GetPeripheralInterfacesOfType<IPeripheralRfidInterface>())
                    {
                        await rfidInstance.RfidStartReading();
                    }

                    await Task.Delay(TimeSpan.FromMilliseconds(timeOnMs),
                        rfidAutoTriggeredLoopCancellationTokenSource.Token);
                    foreach (var rfidInstance in GetPeripheralInterfacesOfType<IPeripheralRfidInterface>())
                    {
                        await rfidInstance.RfidStopReading();
                    }
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }
        }

        Log.Information("Returning from RfidAutoTriggeredLoop");
    }

    /// <summary>
    /// Stands in for reader enabled-change events during auto-triggered mode, when
    /// OnRfidEnabledChanged is detached: it updates the metric and writes the action with the
    /// current UTC time.
    /// </summary>
    private void HandleAutoTriggerMetrics(bool enabled)
    {
        metrics.RfidMetrics ??= new RfidMetrics();
        metrics.RfidMetrics.Enabled = enabled;
        actionProcessor.WriteAction(new ReadPointAction
        {
            Timestamp = DateTime.UtcNow,
            Type = ReadPointActionType.RfidEnabledChange,
            TriggerId = rfidStartStopLastTriggerId,
            RfidEnabled = new RfidEnabledParameters
            {
                Enabled = enabled,
            },
        });
    }

    /// <summary>
    /// False before the first start and after StopRfidAutoTriggeredLoop has cancelled the source.
    /// </summary>
    private bool IsAutoTriggeredLoopRunning =>
        rfidAutoTriggeredLoopCancellationTokenSource is { IsCancellationRequested: false };
}
