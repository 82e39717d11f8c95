using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Channels;
using AsyncAwaitBestPractices;
using HarmonyCommon.Helpers;
using HarmonyCommon.Models.Actions;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Models;
namespace HarmonyReaderCommon.ObservationFilter;
/// <summary>
/// The observation filter service. This service is being used to filter epc's and create from them actions.
/// This procedure is to make sure no unnecessary actions are being generated. The steps it takes:
///     1) Observations are coming in as a continuous stream; an epc can be read several times.
///     2) The most likely antenna is calculated such that each epc is associated with one antenna.
///     3) Keep a list of epcs per antenna per action (arrive, stay, leave)
///     4) Keep track of when an epc is last seen, this determines the actions
///     5) Actions are generated from the lists, after which the list is cleared
/// The service listens to triggers:
///     1) The start stream trigger enables sending observations to the backend for a while
///     2) The clear epcs trigger resets the epcStateDictionary and rfidTagObservationCountDictionary
/// </summary>
public sealed class ObservationFilterService : IObservationFilterInterface, IDisposable
{
    private const double SpeedOfLight = 299.792458;     // Speed of light in meters per microsecond, we use this to simplify the code.
                                                        // This way we can solve laterMicrosecond calculation for lambda used to calculate speed
    // A phase shift of \pi means a travel distance of \frac{\lambda}{2}
    // Purely to simplify the calculation, we use 2 \pi here, but this is dividable by 2, thus creates no extra commplexity
    private const double MaxPhaseShift = 2 * Math.PI;
    // The minimum phase shift age, this is to neglect the second of a double read
    private const double MinAgePhaseSpeedTrackingInSeconds = 0.015;
    // The maximum phase shift age, this is to prevent deduction of speed while interrupted
    private const double MaxAgePhaseSpeedTrackingInSeconds = 0.150;
    // Remove dictionary items which are older than the following amount of seconds
    private const int DictionaryRemovalSeconds = 3;
    // The maximum duration in seconds of the observation queue
    private const int ReadPointObservationQueueMaxDuration = 10;
    // The maximum length of the observation queue
    private const int ReadPointObservationQueueMaxLength = 12000;
    // The queue for RFID tag observations that are to be handled
    private readonly ConcurrentQueue<ReadPointObservation>
        observationQueue = new();
    // How often to send RFID tag observations to the backend
    private TimeSpan ObservationsToBackendInterval { get; } = TimeSpan.FromMilliseconds(100);
    // The interface for actions, having this enables sending actions to backend and reader
    private readonly IActionProcessorInterface actionProcessor;
    // The interface for triggers, having this enables sending triggers
    private readonly ITriggerProcessorInterface triggerProcessor;
    // The interface for the backend, having this enables sending RFID tag observations to the backend
    private readonly IBackendInterface backend;
    // The interface for metrics, having this enables sending metrics to telemetry
    private readonly IMetricsInterface metrics;
    // The channel to queue observations to actions
    private readonly Channel<ReadPointObservation> observationsToActionsChannel;
    // The channel to queue observations to backend
    private readonly Channel<ReadPointObservation> observationsToBackendChannel;
    // The channel to queue observations to sound
    private readonly Channel<ReadPointObservation> observationsToSoundChannel;
    // The delay between the playing of sounds
    private const int SoundPlayDefaultFrequencyInHz = 1200;           // The default frequency for the sound
    private TimeSpan ObservationsSoundPlayedTimeout { get; } = TimeSpan.FromSeconds(30);             // The timeout after which the same epc can make sounds again
    private TimeSpan SoundPlayDefaultDuration { get; } = TimeSpan.FromMilliseconds(250);             // The default duration for the sound
    // The dictionary to keep track of the user memory for each epc
    private readonly ConcurrentDictionary<Epc, Tuple<DateTime, UserMemory?>> userMemoryDictionary = new();
    // The dictionary to keep track of the EpcState for each RfidTag
    private readonly Dictionary<RfidTag, EpcState> epcStateOverallDictionary = new();
    // The dictionary to keep track of the observation count for each RfidTag
    private readonly ConcurrentDictionary<RfidTag, Tuple<int, DateTime>> rfidTagObservationCountDictionary = new();
    // The dictionary to keep track of the PhaseSpeedTracking for each Antenna
    private readonly Dictionary<int, ConcurrentDictionary<Epc, PhaseSpeedTracking>>
        epcPhaseSpeedTrackingPerAntennaDictionary = new();
    // The dictionary to keep track of the played sound per epc
    private readonly ConcurrentDictionary<Epc, DateTime> observationSoundPlayedDictionary = new();
    // This lambda dictionary is used internally to quickly looup the lambda
    private readonly Dictionary<decimal, double> lambdaDividedByMaxPhaseShiftForFrequency = new();
    // The timer to remove old items from the dictionaries
    private readonly Timer cleanDictionariesTimer;
    // The minimum RSSI value
    private decimal? minimumRssiValue;
    // The minimum number of observations
    private int? minimumObservationCount = 1;
    // The time for stay value
    private int timeForStay = SettingsRoot.GetDefault().ObservationFilter!.TimeForStay.GetValueOrDefault();
    // The time to leave value
    private int timeToLeave = SettingsRoot.GetDefault().ObservationFilter!.TimeToLeave.GetValueOrDefault();
    // The interval at which to process observations to actions
    private double actionProcessingInterval = SettingsRoot.GetDefault().ObservationFilter!.ActionProcessingInterval.GetValueOrDefault();
    // The date and time until which observations are to be send to backend
    private DateTime? sendObservationsUntil;
    // Whether to send per antenna actions
    private bool? perAntennaActions;
    // Whether to send stay actions
    private bool? actionStayEnabled;
    // Whether to send current actions
    private bool? actionCurrentEnabled;
    // Whether to do local observation processing
    private bool? enableServerSideObservationProcessing;
    // Whether to enable TID filtered observations
    private bool enableTidFilteredObservations;
    // Whether to calculate speed and distance instead of sending raw observations
    private bool? enableCalculateSpeedAndDistance;
    // The settings for playing sound on new epcs
    private SettingsPlaySoundOnNewEpcs? settingsPlaySoundOnNewEpcs = SettingsRoot.GetDefault().ObservationFilter!.PlaySoundOnNewEpcs;

    // The event to notify that new observations have arrived
    public event Action<List<ReadPointObservation>>? NewObservations;

    /// <summary>
    /// The cancellation token source to cancel the service
    /// </summary>
    private readonly CancellationTokenSource cancellationTokenSource = new();
    /// <summary>
    /// The constructor for the observation filter service
    /// </summary>
    /// <param name="backend">the backend that is associated with this service</param>
    /// <param name="actionProcessor">the actionProcessor that is associated with this service</param>
    /// <param name="triggerProcessor">the triggerProcessor that is associated with this service</param>
    /// <param name="metrics">the metrics that are associated with this service</param>
    /// <param name="settings">the settings that are associated with this service</param>
    public ObservationFilterService(IBackendInterface backend,
        IActionProcessorInterface actionProcessor,
        ITriggerProcessorInterface triggerProcessor,
        IMetricsInterface metrics,
        ISettingsInterface settings)
    {
        this.backend = backend;
        this.metrics = metrics;
        this.actionProcessor = actionProcessor;
        this.triggerProcessor = triggerProcessor;
        // Subscribe to triggers
        this.triggerProcessor.OnTrigger += OnTrigger;
        // Subscribe to actions
        this.actionProcessor.OnAction += action =>
        {
            if (action.Type == ReadPointActionType.RfidEnabledChange)
            {
                if (action.RfidEnabled?.Enabled??false)
                {
                    // Enabling RFID resets the observation counts, so every tag must reach the
                    // minimum count again.
                    rfidTagObservationCountDictionary?.Clear();
                }
            }
        };
        // Subscribe to new settings
        settings.OnNewSettings += OnNewSettings;

        // Make the channels used to send the observations to the backend, for actions, and for play sound
        this.observationsToActionsChannel =
            Channel.CreateBounded<ReadPointObservation>(
                new BoundedChannelOptions(1000) { SingleReader = true, SingleWriter = true });
        this.observationsToBackendChannel =
            Channel.CreateBounded<ReadPointObservation>(
                new BoundedChannelOptions(1000) { SingleReader = true, SingleWriter = true });
        this.observationsToSoundChannel =
            Channel.CreateBounded<ReadPointObservation>(
                new BoundedChannelOptions(1000) { SingleReader = true, SingleWriter = true });
        // Start the background task to clean the dictionaries
        this.cleanDictionariesTimer = new Timer(CleanDictionaries, null, TimeSpan.FromSeconds(DictionaryRemovalSeconds), TimeSpan.FromSeconds(DictionaryRemovalSeconds));
        // Fire and forget the task for sending observations to the backend
        ProcessObservationsToBackend(cancellationTokenSource.Token)
            .SafeFireAndForget(ex => Log.Error(ex, "Exception in ProcessObservationsToBackend"));
        // Fire and forget the task to for to sending observations to the action processor
        ProcessObservationsToActions(cancellationTokenSource.Token)
            .SafeFireAndForget(ex => Log.Error(ex, "Exception in ProcessObservationsToActions"));
        // Fire and forget the task to start the sound processor
        ProcessObservationsToSound(cancellationTokenSource.Token)
            .SafeFireAndForget(ex => Log.Error(ex, "Exception in ProcessObservationsToSound"));
        // Service started
        Log.Information("Service started");
    }
    /// <summary>
    /// Dispose the background task to clean the dictionaries
    /// </summary>
    public void Dispose()
    {
        Log.Information("Service disposed");
        // Call timer to be disposed
        cleanDictionariesTimer?.Dispose();
        // Cancel the cancellation token which takes care of disposing the tasks
        this.cancellationTokenSource.Cancel();
        this.cancellationTokenSource.Dispose();
    }

    /// <summary>
    /// The method to clean the dictionaries
    /// </summary>
    /// <param name="o">the object holding the parameters, which is ignored</param>
    private void CleanDictionaries(object? o)
    {
        // Get the current time
        DateTime utcNow = DateTime.UtcNow;
        // Remove old cleanDataDictionaries
        try
        {
            foreach ((int antenna, ConcurrentDictionary<Epc, PhaseSpeedTracking>? dictionary) in epcPhaseSpeedTrackingPerAntennaDictionary)
            {
                List<Epc> epcsToRemove = new();
                foreach ((Epc epc, PhaseSpeedTracking phaseSpeedTrackingPerAntenna) in dictionary)
                {
                    if (phaseSpeedTrackingPerAntenna.LastSeen is not null)
                    {
                        if (utcNow.Subtract(phaseSpeedTrackingPerAntenna.LastSeen.Value).TotalSeconds > DictionaryRemovalSeconds)
                        {
                            epcsToRemove.Add(epc);
                        }
                    }
                }
                epcsToRemove.ForEach(e => dictionary.TryRemove(e, out _));
            }
            // Remove old rfid tags that stayed below the minimum observation count from rfidTagObservationCountDictionary
            List<RfidTag> rfidTagsToRemove = new();
            foreach ((RfidTag rfidTag, (int observationCount, DateTime observationCountTimestamp)) in rfidTagObservationCountDictionary)
            {
                // Only tags still below the minimum are dropped. Tags that reached it keep their
                // count until they leave, so they are not blocked again after a short pause.
                if (utcNow.Subtract(observationCountTimestamp).TotalSeconds > DictionaryRemovalSeconds &&
                    observationCount < minimumObservationCount)
                {
                    rfidTagsToRemove.Add(rfidTag);
                }
            }
            rfidTagsToRemove.ForEach(e => rfidTagObservationCountDictionary.TryRemove(e, out _));
#pragma warning disable CA1031
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Exception in cleaning epcPhaseSpeedTrackingPerAntennaDictionary");
        }
        // Remove old epcsToRemove from userMemoryDictionary
        try
        {
            List<Epc> epcsToRemove = new();
            foreach ((Epc epc, (DateTime timestamp, UserMemory? userMemory)) in userMemoryDictionary)
            {
                if (utcNow.Subtract(timestamp).TotalSeconds > DictionaryRemovalSeconds)
                {
                    epcsToRemove.Add(epc);
                }
            }
            epcsToRemove.ForEach(e => userMemoryDictionary.TryRemove(e, out _));
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Exception in cleaning userMemoryDictionary");
        }
#pragma warning restore CA1031
    }

    #region private methods

    /// <summary>
    /// Adds observations to the queue of observations coming in
    /// Also generates an event to indicate new observations have arrived
    /// </summary>
    /// <param name="observations">the list of RFID tag observations that are to be added</param>
    public void AddObservations(List<ReadPointObservation> observations)
    {
        // Calculate speed and distance if enabled
        observations.ForEach(CalculateSpeedAndDistance);
        // Generate event indicating new observations
        NewObservations?.Invoke(observations);
        // Process observations before possibly sending them
        observations.ForEach(o =>
        {
            // Update the user memory dictionary
            if (o.UserMemory is not null)
            {
                // Missing timestamps are stored as DateTime.MinValue, so such entries are removed
                // at the next cleanup.
                userMemoryDictionary[o.Epc] = new Tuple<DateTime, UserMemory?>(o.Timestamp.GetValueOrDefault(), o.UserMemory);
            }
            // Add to observation queue
            observationsToBackendChannel.Writer.TryWrite(o);
            observationsToActionsChannel.Writer.TryWrite(o);
            observationsToSoundChannel.Writer.TryWrite(o);
            // Keep the queue within its maximum length
            while (observationQueue.Count >= ReadPointObservationQueueMaxLength - 1)
            {
                if (!observationQueue.TryDequeue(out _))
                {
                    Log.Warning("Error in dequeuing from observationQueue");
                }
            }
            // Add the observation to the queue
            observationQueue.Enqueue(o);
        });
    }
    /// <summary>
    /// The queue of RFID tag observations that are to be handled is a queue that shortly hold the observations.
    /// This contains only the latest observations received from the readers, the queue is kept within limits in size.
    /// Only the observations between two dates from this queue are returned.
    /// </summary>
    /// <returns>All observations from the queue between from and until.</returns>
    public IEnumerable<ReadPointObservation> GetRangeFromQueue(DateTime from, DateTime until)
    {
        // Enumerating a ConcurrentQueue takes a snapshot, so concurrent enqueues and dequeues do
        // not break the enumeration.
        return observationQueue.Where(o => o.Timestamp >= from && o.Timestamp <= until);
    }

    /// <summary>
    /// Handle triggers such as clear epcs and start stream
    /// </summary>
    /// <param name="trigger">the trigger</param>
    private void OnTrigger(ReadPointTrigger trigger)
    {
        switch (trigger.Type)
        {
            case ReadPointTriggerType.RfidClear:
                // ClearEpcs resets the tag state, the beep history and the counts. Currently
                // present tags then arrive again and beep again.
                lock (epcStateOverallDictionary)
                {
                    epcStateOverallDictionary.Clear();
                }
                observationSoundPlayedDictionary?.Clear();
                rfidTagObservationCountDictionary?.Clear();
                break;
            case ReadPointTriggerType.StreamObservations:
                // Without an expiration in the trigger, streaming lasts five minutes from now. A
                // later StartStream replaces the end time and does not extend it.
                sendObservationsUntil = trigger.Stream?.Expiration ?? DateTime.UtcNow.AddMinutes(5);
                Log.Information("Will send observations until {SendObservationsUntil}", sendObservationsUntil);
                break;
        }
    }

    /// <summary>
    /// Helper method to send an action
    /// </summary>
    /// <param name="readPointAction">the action that is to be sent</param>
    private void SendAction(ReadPointAction readPointAction)
    {
        readPointAction.Timestamp = DateTime.UtcNow;
        actionProcessor.WriteAction(readPointAction);
    }

    private static void SafelyAdd<T>(IDictionary<T, List<RfidTag>> dictionary, T key, RfidTag value)
    {
        if (!dictionary.ContainsKey(key))
        {
            dictionary[key] = new List<RfidTag>();
        }
        dictionary[key].Add(value);
    }

    /// <summary>
    /// The observation filter is used split the filtered observations into three actions
    /// It keeps track of the last seen for each epc, the new epcs that must be send to backend, the epcs for stay, and the epcs for leave
    ///  1) When an epc is first send through the filter, it adds it to the epc list, sets the last seen to utcNow
    ///  2) When a new observation of an epc comes in, it checks when the epc was last seen and if the difference is larger than one second
    ///      and adds it back for the stay action, sets the last seen to utcNow
    ///  3) When an epc hasn't been seen for more than three second, it adds it for the last action
    ///  4) When arrive, stay and leave actions have been computed, all epcs in the dictionary are send for the current action
    /// </summary>
    /// <param name="observationsPerRfidTag">observations grouped per RFID tag</param>
    /// <param name="epcStateDictionary">a dictionary per RFID tag containing the last spotted date/time</param>
    /// <param name="mostLikelyAntennaPerEpc">a dictionary per RFID tag spotted containing for each the most likely antenna</param>
    private void ProcessObservations(Dictionary<RfidTag, List<ReadPointObservation>> observationsPerRfidTag,
        IDictionary<RfidTag, EpcState> epcStateDictionary,
        IDictionary<RfidTag, int> mostLikelyAntennaPerEpc)
    {
        DateTime utcNow = DateTime.UtcNow;
        // Create a stopwatch to measure the performance of the operation
        Stopwatch sw = Stopwatch.StartNew();
        // Make a list of all epcs that have to be send for action: arrive, stay, and leave
        List<RfidTag> epcsForArrive = new();
        List<RfidTag> epcsForStay = new();
        List<RfidTag> epcsForLeave = new();
        // Make a list of all antenna, rftTags for a certain action
        Dictionary<int, List<RfidTag>> epcsForArriveByAntenna = new();
        Dictionary<int, List<RfidTag>> epcsForStayByAntenna = new();
        Dictionary<int, List<RfidTag>> epcsForLeaveByAntenna = new();
        Dictionary<(int, int), List<RfidTag>> epcsForMoveAcrossAntennas = new();
        Dictionary<int, bool> antennas = new();
        // Loop over all observed epcs
        foreach ((RfidTag rfidTag, List<ReadPointObservation> observations) in observationsPerRfidTag)
        {
            // Get the most likely antenna
            int antenna = mostLikelyAntennaPerEpc[rfidTag];
            // Get the latest time for the RfidTag from the list of observations
            DateTime observationTimestamp = observations.Last().Timestamp ?? DateTime.UtcNow;
            // Check if the EPC was already in the dictionary
            if (epcStateDictionary.TryGetValue(rfidTag, out EpcState? epcState))
            {
                // Check if the antennas are different
                if (epcState.LastMostLikelyAntenna != antenna)
                {
                    // Keep track of the fact that the tag has moved from one antenna to another
                    SafelyAdd(epcsForMoveAcrossAntennas, ( antenna, epcState.LastMostLikelyAntenna ), rfidTag);
                    antennas[epcState.LastMostLikelyAntenna] = true;
                    antennas[antenna] = true;
                    epcState.UpdateLastActionPerAntenna();
                }
                // Update the epcStateDictionary
                epcState.UpdateLastSeen(observationTimestamp, antenna);
            }
            else
            {
                // Add the epc and the timestamp to the dictionary
                epcStateDictionary.Add(rfidTag, new EpcState(observationTimestamp, antenna));
                SafelyAdd(epcsForArriveByAntenna, antenna, rfidTag);
                epcsForArrive.Add(rfidTag);
                antennas[antenna] = true;
            }
        }
        // Loop through all epcs and put them in respective list for arrive, stay or leave
        // New marked as arrive on previous step
        // Marked as stay is already in dictionary and more than TimeForStay old
        // Marked as leave is in dictionary and iff present long enough
        // Marked as current are those present long enough or any arriving
        foreach (KeyValuePair<RfidTag, EpcState> epcStateKvp in epcStateDictionary)
        {
            RfidTag rfidTag = epcStateKvp.Key;
            EpcState epcState = epcStateKvp.Value;
            // Check if the epc is to be removed and sent as a leave, if needed sent leave action
            if (epcState.LastSeen.Add(TimeSpan.FromSeconds(timeToLeave)) < utcNow)
            {
                epcsForLeave.Add(rfidTag);
                SafelyAdd(epcsForLeaveByAntenna, epcState.LastMostLikelyAntenna, rfidTag);
                antennas[epcState.LastMostLikelyAntenna] = true;
            }
            else
            {
                // Check if the epc is present for TimeForStay period
                // First epc is above threshold
                if (epcState.LastSeen.Add(TimeSpan.FromSeconds(timeForStay)) > utcNow)
                {
                    // Check if the epc is to be added in the stay list, if needed sent stay action
                    if (epcState.LastAction.Add(TimeSpan.FromSeconds(timeForStay)) < utcNow)
                    {
                        // Update the last action time for the rfid tag
                        epcState.UpdateLastAction();
                        epcsForStay.Add(rfidTag);
                    }
                    // Check if the epc is to be added in the stay list for the antenna, if needed sent stay per antenna action
                    if (epcState.LastActionPerAntenna.Add(TimeSpan.FromSeconds(timeForStay)) < utcNow &&
                        !epcsForMoveAcrossAntennas.Any(a => a.Value.Contains(rfidTag)))
                    {
                        epcState.UpdateLastActionPerAntenna();
                        SafelyAdd(epcsForStayByAntenna, epcState.LastMostLikelyAntenna, rfidTag);
                    }
                }
            }
        }
        // If needed sent arrive action
        if (epcsForArrive.Count > 0)
        {
            ReadPointAction readPointActionForArrive = new()
            {
                Type = ReadPointActionType.RfidArrive,
                Rfid = new RfidActionParameters
                {
                    Epcs =  epcsForArrive.Select(rfidTag => rfidTag.Epc),
                    RfidTags = epcsForArrive,
                }
            };
            if (perAntennaActions == true && epcsForArriveByAntenna.Count > 0)
            {
                readPointActionForArrive.Rfid.PerAntenna = new List<RfidPerAntennaParameters>();
                foreach ((int antenna, List<RfidTag> epcs) in epcsForArriveByAntenna)
                {
                    readPointActionForArrive.Rfid.PerAntenna.Add(
                    new RfidPerAntennaParameters
                    {
                        Antenna = antenna,
                        RfidTags = epcs,
                        Epcs = epcs.Select(rfidTag => rfidTag.Epc),
                    });
                }
            }
            SendAction(readPointActionForArrive);
        }
        // If needed sent move across antennas
        if (epcsForMoveAcrossAntennas.Count > 0 && perAntennaActions == true)
        {
            ReadPointAction readPointActionForMoveAcrossAntennas = new()
            {
                Type = ReadPointActionType.RfidAntennaChange,
                Rfid = new RfidActionParameters
                {
                    PerAntenna = new List<RfidPerAntennaParameters>(),
                }
            };
            foreach (KeyValuePair<(int, int), List<RfidTag>> kvp in epcsForMoveAcrossAntennas)
            {
                (int newAntenna, int previousAntenna) = kvp.Key;
                List<RfidTag> epcs = kvp.Value;
                readPointActionForMoveAcrossAntennas.Rfid.PerAntenna.Add(
                    new RfidPerAntennaParameters
                    {
                        Antenna = newAntenna,
                        PreviousAntenna = previousAntenna,
                        RfidTags = epcs,
                        Epcs = epcs.Select(rfidTag => rfidTag.Epc),
                    });
            }
            SendAction(readPointActionForMoveAcrossAntennas);
        }
        // If needed sent stay action
        if (epcsForStay.Count > 0 && actionStayEnabled == true)
        {
            ReadPointAction readPointActionForStay = new()
            {
                Type = ReadPointActionType.RfidStay,
                Rfid = new RfidActionParameters
                {
                    RfidTags = epcsForStay,
                    Epcs = epcsForStay.Select(rfidTag => rfidTag.Epc),
                }
            };
            if (perAntennaActions == true && epcsForStayByAntenna.Count > 0)
            {
                readPointActionForStay.Rfid.PerAntenna = new List<RfidPerAntennaParameters>();
                foreach ((int antenna, List<RfidTag> epcs) in epcsForStayByAntenna)
                {
                    readPointActionForStay.Rfid.PerAntenna.Add(
                        new RfidPerAntennaParameters
                        {
                            Antenna = antenna,
                            RfidTags = epcs,
                            Epcs = epcs.Select(rfidTag => rfidTag.Epc),
                        });
                }
            }
            SendAction(readPointActionForStay);
        }
        // If needed sent leave action will be sent
        if (epcsForLeave.Count > 0)
        {
            // Make a rfid tag action parameters list
            ReadPointAction readPointActionForLeave = new()
            {
                Type = ReadPointActionType.RfidLeave,
                Rfid = new RfidActionParameters
                {
                    RfidTags = epcsForLeave,
                    Epcs = epcsForLeave.Select(rfidTag => rfidTag.Epc),
                }
            };
            if (perAntennaActions ==true && epcsForLeaveByAntenna.Count > 0)
            {
                readPointActionForLeave.Rfid.PerAntenna = new List<RfidPerAntennaParameters>();
                foreach ((int antenna, List<RfidTag> epcs) in epcsForLeaveByAntenna)
                {
                    readPointActionForLeave.Rfid.PerAntenna.Add(
                    new RfidPerAntennaParameters
                    {
                        Antenna = antenna,
                        RfidTags = epcs,
                        Epcs = epcs.Select(rfidTag => rfidTag.Epc),
                    });
                }
            }
            SendAction(readPointActionForLeave);
                // The state and the count are removed only after the leave action has been built,
                // because the action's RfidTags list still refers to epcsForLeave. Dropping the
                // count means a returning tag must reach the minimum observation count again.
                epcsForLeave.ForEach(e => epcStateDictionary.Remove(e));
            epcsForLeave.ForEach(e => rfidTagObservationCountDictionary.TryRemove(e, out _));
        }
        // If needed sent current action will be sent
        if (epcsForLeave.Count > 0 ||
            epcsForArrive.Count >0 ||
            antennas.Count >0 )
        {
            if (actionCurrentEnabled == true)
            {
                // The full list of present tags is sent only when the set of tags changed. When
                // only antennas changed, the overall list is empty and only the per-antenna lists
                // carry data.
                ICollection<RfidTag> rfidTags = epcsForLeave.Count > 0 || epcsForArrive.Count >0 ? epcStateDictionary.Keys : new List<RfidTag>();
                // Make a rfid tag action parameters list
                ReadPointAction readPointActionForCurrent = new()
                {
                    Type = ReadPointActionType.RfidCurrent,
                    Rfid = new RfidActionParameters
                    {
                        RfidTags = rfidTags,
                        Epcs = rfidTags.Select(rfidTag => rfidTag.Epc),
                    }
                };
                if (perAntennaActions == true)
                {
                    Dictionary<int, List<RfidTag>>? epcsPerAntenna = epcStateDictionary.Select(e => new {e.Key, e.Value.LastMostLikelyAntenna})
                        .GroupBy(g => g.LastMostLikelyAntenna)
                        .ToDictionary(g => g.Key, g => g.Select(l => l.Key).ToList());
                    if (antennas.Count > 0)
                    {
                        readPointActionForCurrent.Rfid.PerAntenna = new List<RfidPerAntennaParameters>();
                        // Only antennas touched in this cycle are reported. An antenna whose last
                        // tag has left gets an empty list, so receivers can clear it.
                        foreach ((int antenna, _) in antennas)
                        {
                            List<RfidTag>?epcsForAntenna = epcsPerAntenna.TryGetValue(antenna, out List<RfidTag>? epcs) ? epcs :
                                new List<RfidTag>();
                            readPointActionForCurrent.Rfid.PerAntenna.Add(
                                new RfidPerAntennaParameters
                                {
                                    Antenna = antenna,
                                    Epcs = epcsForAntenna.Select(rfidTag => rfidTag.Epc),
                                    RfidTags = epcsForAntenna,
                                });
                        }
                    }
                }
                SendAction(readPointActionForCurrent);
            }
        }
        // The time needed for processing observations
        Log.Verbose("  Processed observations in {Time} ms [arrive, stay, leave] {ArriveCount} {StayCount} {LeaveCount} => {CurrentCount} {CountDictionaryLength}",
            sw.ElapsedMilliseconds, epcsForArrive.Count, epcsForStay.Count, epcsForLeave.Count, epcStateDictionary.Count, rfidTagObservationCountDictionary.Count);
    }

    /// <summary>
    /// Calculate speed and distance for an observation
    /// </summary>
    /// <param name="observation">the observation</param>
    private void CalculateSpeedAndDistance(ReadPointObservation observation)
    {
        // Check if needed
        if (enableCalculateSpeedAndDistance != true)
        {
            return;
        }
        // If we have the necessary data
        if (observation is { Phase: not null, Frequency: not null, Antenna: not null })
        {
            // Add to the dictionary if needed
            if (!epcPhaseSpeedTrackingPerAntennaDictionary.ContainsKey(observation.Antenna.Value))
            {
                epcPhaseSpeedTrackingPerAntennaDictionary.Add(observation.Antenna.Value, new ConcurrentDictionary<Epc, PhaseSpeedTracking>());
            }
            // Get the dictionary
            if (!epcPhaseSpeedTrackingPerAntennaDictionary.TryGetValue(observation.Antenna.Value, out ConcurrentDictionary<Epc, PhaseSpeedTracking>? epcPhaseSpeedTrackingDictionary)) {
                Log.Error("The dictionary should always be available, this should not happen");
                return;
            }
            // Get the rssi as double
            double? rssiAsDouble = null;
            if (observation.Rssi != null)
            {
                rssiAsDouble = (double)observation.Rssi;
            }
            // Get the last phase speed tracking
            if (!epcPhaseSpeedTrackingDictionary.TryGetValue(observation.Epc, out PhaseSpeedTracking? phaseSpeedTracking))
            {
                // There was no record yet we add it for the next time
                epcPhaseSpeedTrackingDictionary.TryAdd(observation.Epc, new PhaseSpeedTracking
                {
                    LastSeen = observation.Timestamp,
                    LastFrequency = observation.Frequency,
                    LastPhase = observation.Phase,
                    LastRssi = rssiAsDouble,
                });
            }
            else
            {
                // Some values
                DateTime lastSeen = phaseSpeedTracking.LastSeen.GetValueOrDefault();
                DateTime observationTimestamp = observation.Timestamp.GetValueOrDefault();
                // Both timestamps fall back to DateTime.MinValue when they are missing, so a
                // missing timestamp makes the age huge and speed is then skipped by the MaxAge
                // check.
                double age = observationTimestamp.Subtract(lastSeen).TotalSeconds;
                // Check if it makes sense
                if (age < MinAgePhaseSpeedTrackingInSeconds)
                {
                    // This is usually a double, we already got this one, skip
                    return;
                }
                // To prevent miscalculation because the tag has been phased out and a long time later back
                //  we only process if the age is not too y
                if (age < MaxAgePhaseSpeedTrackingInSeconds)
                {
                    // And make sure the frequency is the same
                    if (observation.Frequency == phaseSpeedTracking.LastFrequency)
                    {
                        // Get lambda using the dictionary if needed
                        if (!lambdaDividedByMaxPhaseShiftForFrequency.TryGetValue(observation.Frequency.Value,
                                out double lambdaDividedByMaxPhaseShift))
                        {
                            // Half a wavelength per full 2π turn, since the signal travels to the
                            // tag and back. For example, at 915 (in the units Frequency uses, with
                            // SpeedOfLight in metres per microsecond, so MHz), 299.792458 / 2 /
                            // 915 ≈ 0.1638 m, and divided by 2π that is ≈ 0.02607 m per radian of
                            // phase difference.
                            lambdaDividedByMaxPhaseShift = SpeedOfLight / 2 / (double)observation.Frequency.Value /
                                                           MaxPhaseShift;
                            lambdaDividedByMaxPhaseShiftForFrequency.Add(observation.Frequency.Value,
                                lambdaDividedByMaxPhaseShift);
                        }
                        // Calculate speed
                        // Make sure we are in between -Pi and Pi
                        double phaseDifference = observation.Phase.GetValueOrDefault() - phaseSpeedTracking.LastPhase.GetValueOrDefault();
                        // Wraps the phase difference into the range -π to π, so a reading that
                        // wrapped past 0 or 2π counts as a short move and not as almost a full
                        // turn. For example, a move from 6.1 to 0.1 rad gives -6.0, which becomes
                        // +0.283.
                        if (phaseDifference < -Math.PI)
                        {
                            phaseDifference += MaxPhaseShift;
                        }
                        else if (phaseDifference > Math.PI)
                        {
                            phaseDifference -= MaxPhaseShift;
                        }
                        // The sign of the phase difference gives the sign of the speed. A
                        // difference of 0.283 rad at 915 MHz is about 0.00738 m, and over an age
                        // of 0.05 s that is about 0.148 m/s.
                        double distance = phaseDifference * lambdaDividedByMaxPhaseShift;
                        observation.Speed = distance / age;
                        // The speed belongs to the midpoint between the two reads, not to the
                        // current read.
                        observation.SpeedTimestamp = lastSeen.AddSeconds(age / 2);
                    }
                }
                // Don't forget to update the last seen
                phaseSpeedTracking.LastSeen = observation.Timestamp;
                phaseSpeedTracking.LastFrequency = observation.Frequency;
                phaseSpeedTracking.LastPhase = observation.Phase;
                phaseSpeedTracking.LastRssi = rssiAsDouble;
            }
        }
    }
    /// <summary>
    /// Calculate most likely antenna for each tag, use the highest observed rssi value only
    /// </summary>
    /// <param name="observationsPerRfidTag">all observations per rfidTag</param>
    /// <returns>a dictionary indicating for each observed epcs what is the most likely antenna for the epc</returns>
    private Dictionary<RfidTag, int> CalculateMostLikelyAntenna(Dictionary<RfidTag, List<ReadPointObservation>> observationsPerRfidTag)
    {
        Dictionary<RfidTag, int> result = new();
        foreach ((RfidTag rfidTag, List<ReadPointObservation> observations) in observationsPerRfidTag)
        {
            // Get the observation with the highest rssi value
            int? mostLikelyAntenna = observations.OrderByDescending(o => o.Rssi).ToList().FirstOrDefault()?.Antenna;
            // Add it to the result
            result.Add(rfidTag, mostLikelyAntenna??0);
        }
        return result;
    }
    /// <summary>
    /// Send observations to the backend.
    /// It sends all observations it has received since the last time this method was called,
    /// as long as streaming was requested or server side observation processing is enabled.
    /// </summary>
    /// <returns>The task of sending observations to the backend</returns>
    private async Task ProcessObservationsToBackend(CancellationToken cancellationToken)
    {
        ChannelReader<ReadPointObservation> reader = observationsToBackendChannel.Reader;
        ChannelWriter<ObservationMetric>? observationMetricWriter = metrics.ObservationMetricChannelWriter;
        ChannelWriter<List<ReadPointObservation>> observationWriter = backend.ObservationChannelWriter;
        Log.Information("Processing observations to backend started");
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Wait for next send interval
                await Task.Delay(ObservationsToBackendInterval, cancellationToken);
                List<ReadPointObservation> observations = new();
                while (reader.TryRead(out ReadPointObservation? observation))
                {
                    observations.Add(observation);
                }
                if (observations.Count > 0)
                {
                    // sendObservationsUntil may be in local or UTC time, so it is normalised
                    // before comparing. While it is null the comparison is false and only
                    // server-side processing sends data.
                    DateTime? sendObservationsUntilUtc = sendObservationsUntil?.ToUniversalTime();
                    if (sendObservationsUntilUtc > DateTime.UtcNow || (enableServerSideObservationProcessing ?? false))
                    {
                        try
                        {
                            await observationWriter.WriteAsync(observations, cancellationToken);
                        }
                        catch (OperationCanceledException exc)
                        {
                            Log.Information(exc, "Writing observations to channel canceled");
                        }
                        catch (ChannelClosedException exc)
                        {
                            Log.Information(exc, "Error writing observations to channel: channel closed");
                        }
#pragma warning disable CA1031
                        catch (Exception exc)
                        {
                            Log.Warning(exc, "Error writing observations to channel");
                        }
#pragma warning restore CA1031
                    }
                }
                // Write observation metrics
                CreateMetrics(observations, observationMetricWriter);
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
#pragma warning disable CA1031
            catch (Exception exc)
            {
                Log.Error(exc, "Error in processing observations to backend");
            }
#pragma warning restore CA1031
        }
        Log.Information("Processing observations to backend canceled");
    }

    private IEnumerable<ReadPointObservation> FilterObservationsByMinimumRssi(IEnumerable<ReadPointObservation> observations, decimal? minimumRssi = null)
    {
        minimumRssi??= minimumRssiValue;
        // The comparison is strict, so a read exactly at the minimum is dropped. A read with no
        // RSSI counts as 0.
        return minimumRssi.HasValue ? observations.Where(o => o.Rssi.GetValueOrDefault() > minimumRssi) : observations;
    }

    /// <summary>
    /// Process the observations send to the actions
    /// </summary>
    /// <param name="cancellationToken">the cancellation token to cancel this task</param>
    private async Task ProcessObservationsToActions(CancellationToken cancellationToken)
    {
        ChannelReader<ReadPointObservation> reader = observationsToActionsChannel.Reader;
        Log.Information("Processing observations to actions started");
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Wait for next processing interval
                await Task.Delay(TimeSpan.FromSeconds(actionProcessingInterval), cancellationToken);
                // Return when the server is expected to process the observations
                if (enableServerSideObservationProcessing ?? false)
                {
                    continue;
                }
                // Set up watch
                Stopwatch sw = Stopwatch.StartNew();
                // Read the observations from the queue
                List<ReadPointObservation> observations = new(reader.Count);
                while (reader.TryRead(out ReadPointObservation? observation))
                {
                    observations.Add(observation);
                }
                // Group the observations by epc, but only the ones above minimum rssi
                List<ReadPointObservation> observationsToProcess = FilterObservationsByMinimumRssi(observations)
                    .ToList();
                // When enabled, filter observations by the tid values
                if (enableTidFilteredObservations)
                {
                    observationsToProcess = observationsToProcess.Where(observation => observation.Tid != null).ToList();
                }
                Dictionary<RfidTag, List<ReadPointObservation>> observationsPerRfidTag = observationsToProcess
                    .Select(observation => new ValueTuple<RfidTag, ReadPointObservation>(new RfidTag(observation.Epc, observation.Tid, observation.UserMemory), observation))
                    .GroupBy(t => t.Item1)
                    .ToDictionary(groupingOuter => groupingOuter.Key,
                        grouping => grouping.Select(g => g.Item2).ToList());
                // Additionally, if the minimum observation count is set, we only
                // allow there that much observations pr seen epc
                Dictionary<RfidTag, List<ReadPointObservation>> resultObservationsPerEpc = observationsPerRfidTag;
                if (minimumObservationCount != null)
                {
                    foreach ((RfidTag rfidTag, List<ReadPointObservation> observationOuter) in observationsPerRfidTag)
                    {
                        if (rfidTagObservationCountDictionary.TryGetValue(rfidTag, out Tuple<int, DateTime>? rfidTagObservationCount))
                        {
                            rfidTagObservationCountDictionary[rfidTag] = new Tuple<int, DateTime>(observationOuter.Count + rfidTagObservationCount.Item1, DateTime.UtcNow);
                        }
                        else
                        {
                            rfidTagObservationCountDictionary.TryAdd(rfidTag, new Tuple<int, DateTime>(observationOuter.Count, DateTime.UtcNow));
                        }
                    }
                    resultObservationsPerEpc = observationsPerRfidTag
                        .Where(kvp => rfidTagObservationCountDictionary[kvp.Key].Item1 >= minimumObservationCount.GetValueOrDefault(1))
                        .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                }
                // Calculate the most likely antenna for the observations
                Dictionary<RfidTag, int> mostLikelyAntennaPerRfidTag = CalculateMostLikelyAntenna(observationsPerRfidTag);
                // Perform the filtering
                lock (epcStateOverallDictionary)
                {
                    ProcessObservations(resultObservationsPerEpc, epcStateOverallDictionary, mostLikelyAntennaPerRfidTag);
                }
                // Log how fast the filtering is
                Log.Verbose("  Processed {Count} observations (above RSSI {AboveRssiCount}, unique EPCs {UniqueEpcs}) in {Time}ms",
                    observations.Count, observationsToProcess.Count, observationsPerRfidTag.Count, sw.ElapsedMilliseconds);
            }
            catch (OperationCanceledException exc)
            {
                Log.Information(exc, "Processing observations canceled");
            }
#pragma warning disable CA1031
            catch (Exception exc)
            {
                Log.Error(exc, "Error in processing observations to actions");
            }
#pragma warning restore CA1031
        }
        Log.Information("Processing observations to actions canceled");
    }

    /// <summary>
    /// Process the observations send to the sound
    /// </summary>
    private async Task ProcessObservationsToSound(CancellationToken cancellationToken)
    {
        // Make a channel reader from the observationToSoundChannel
        ChannelReader<ReadPointObservation> reader = observationsToSoundChannel.Reader;
        Log.Information("Processing observations to sounds started");
        while (!cancellationToken.IsCancellationRequested)
        {
            bool soundPlayed = false;
            try
            {
                // Check if the sound on new EPCs is enabled
                if (settingsPlaySoundOnNewEpcs != null)
                {
                    // Make a list
                    List<ReadPointObservation> observations = new(reader.Count);
                    // Loop over all messages
                    while (reader.TryRead(out ReadPointObservation? observation))
                    {
                        observations.Add(observation);
                    }
                    // Get frequency
                    int frequency = settingsPlaySoundOnNewEpcs.Frequency ?? SoundPlayDefaultFrequencyInHz;
                    // Get duration
                    int duration = settingsPlaySoundOnNewEpcs.Duration ?? (int)SoundPlayDefaultDuration.TotalMilliseconds;
                    // Check which observations to play a sound for
                    foreach (ReadPointObservation observation in observations)
                    {
                        // TryAdd succeeds only for an EPC not heard within
                        // ObservationsSoundPlayedTimeout, so a tag beeps once per 30 s. At most
                        // one sound is triggered per pass, however many tags are new.
                        if (observationSoundPlayedDictionary.TryAdd(observation.Epc, DateTime.UtcNow))
                        {
                            if (!soundPlayed)
                            {
                                soundPlayed = true;
                                triggerProcessor.Trigger(new ReadPointTrigger
                                {
                                    Type = ReadPointTriggerType.SoundPlay, Sound = new SoundParameters
                                    {
                                        FrequencyInHz = (uint)frequency, DurationInMs = (uint)duration
                                    }
                                });
                            }
                        }
                    }
                    // Clean out old Epcs
                    observationSoundPlayedDictionary.Where(o => DateTime.UtcNow.Subtract(o.Value) > ObservationsSoundPlayedTimeout)
                        .ToList().ForEach(e => observationSoundPlayedDictionary.Remove(e.Key, out _));
                    // Wait till the sound has finished
                    await Task.Delay(duration + (int)SoundPlayDefaultDuration.TotalMilliseconds, cancellationToken);
                    continue;
                }
                // When sound is off the channel is not drained. Its writes are then dropped once
                // it holds 1000 items, and enabling sound first plays for that stale backlog.
                await Task.Delay(SoundPlayDefaultDuration, cancellationToken);
            }
            catch (OperationCanceledException exc)
            {
                Log.Information(exc, "Processing observations to sound canceled");
            }
#pragma warning disable CA1031
            catch (Exception exc)
            {
                Log.Error(exc, "Error in processing observations to sound");
            }
#pragma warning restore CA1031
        }
        Log.Information("Processing observations to sound canceled");
    }

    /// <summary>
    /// Metrics
    /// </summary>
    /// <param name="observations">observations</param>
    /// <param name="observationMetricWriter">observation metrics writer</param>
    private static void CreateMetrics(IReadOnlyCollection<ReadPointObservation> observations, ChannelWriter<ObservationMetric>? observationMetricWriter)
    {
        if (observationMetricWriter == null)
        {
            return;
        }
        // Create some metrics from the observations
        observations.Select(o => new {o.Antenna, o.Frequency}).GroupBy(o => o).Select(g => new ObservationMetric
        {
            Antenna = g.Key.Antenna,
            Frequency = g.Key.Frequency,
            Count = g.Count()
        }).ToList().ForEach(o =>
        {
            if (!observationMetricWriter.TryWrite(o))
            {
                Log.Warning("Error writing observationMetric");
            }
        });
    }

    /// <summary>
    /// Handle when settings have changed
    /// </summary>
    /// <param name="newSettings">the settings that have changed</param>
    private void OnNewSettings(SettingsRoot? newSettings)
    {
        // Timings
        timeForStay = newSettings?.ObservationFilter?.TimeForStay ?? SettingsRoot.GetDefault().ObservationFilter!.TimeForStay.GetValueOrDefault();
        timeToLeave = newSettings?.ObservationFilter?.TimeToLeave ?? SettingsRoot.GetDefault().ObservationFilter!.TimeToLeave.GetValueOrDefault();
        actionProcessingInterval = newSettings?.ObservationFilter?.ActionProcessingInterval ?? SettingsRoot.GetDefault().ObservationFilter!.ActionProcessingInterval.GetValueOrDefault();
        // Filtering
        minimumRssiValue = newSettings?.ObservationFilter?.MinimumRssiValue;
        minimumObservationCount = newSettings?.ObservationFilter?.MinimumObservationCount;
        // Settings
        perAntennaActions = newSettings?.ObservationFilter?.PerAntennaActions;
        actionStayEnabled = newSettings?.ObservationFilter?.ActionStayEnabled;
        actionCurrentEnabled = newSettings?.ObservationFilter?.ActionCurrentEnabled;
        enableServerSideObservationProcessing = newSettings?.ObservationFilter?.EnableServerSideObservationProcessing;
        settingsPlaySoundOnNewEpcs = newSettings?.ObservationFilter?.PlaySoundOnNewEpcs;
        enableCalculateSpeedAndDistance = newSettings?.ObservationFilter?.EnableCalculateSpeedAndDistance;
        // TID filtering is enabled only when the reader is set to read at least 6 TID words
        // starting at word 0.
        this.enableTidFilteredObservations = newSettings?.Rfid?.IncludeTidMemory?.WordCount >= 6 &&
                                             newSettings?.Rfid?.IncludeTidMemory?.WordPointer == 0;
    }

    /// <summary>
    /// Calculates the most likely tag
    /// </summary>
    /// <param name="observationsPerRfidTag">all observations per rfidTag</param>
    /// <returns>the primary tag, or null when there isn't one found</returns>
    private static RfidTag? CalculatePrimary(Dictionary<RfidTag, List<ReadPointObservation>> observationsPerRfidTag)
    {
        // The primary tag must be stronger than the runner-up by more than 6 dB. For example, -20
        // against -27 qualifies, but -20 against -26 does not.
        decimal rssiDifference = 6;
        // Rssi values weaker than -35 are not considered valid
        const decimal validRssiLimit = -35;
        // Order the tags by highest rssi
        List<KeyValuePair<RfidTag, decimal?>> rfidTagRssi = observationsPerRfidTag.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Max(o => o.Rssi)).OrderByDescending(kvp => kvp.Value).ToList();
        // We must have at least one
        if (rfidTagRssi.Count == 0 || rfidTagRssi[0].Value < validRssiLimit)
        {
            return null;
        }
        // If there is only one, that is the one
        if (rfidTagRssi.Count == 1)
        {
            return rfidTagRssi[0].Key;
        }
        // If there are at least two, the difference between the first and the second must be some minimal amount of db
        if (rfidTagRssi[0].Value - rfidTagRssi[1].Value > rssiDifference)
        {
            return rfidTagRssi[0].Key;
        }
        // Okay, none of them qualified as a primary
        return null;
    }
    #endregion private methods

    /// <summary>
    /// The logger for the service
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext<ObservationFilterService>();
    /// <summary>
    /// Create a RFID tag summary
    /// </summary>
    /// <param name="start">start denotes the start date and time for the summary</param>
    /// <param name="stop">stop denotes the stop date and time for the summary</param>
    /// <param name="triggerId">the id of the trigger that requested the summary</param>
    public void CreateRfidSummary(DateTime start, DateTime stop, string? triggerId)
    {
        try
        {
            // Set guardrail
            if ((stop - start).TotalSeconds > 10)
            {
                return;
            }

            // Get observations from observation queue
            List<ReadPointObservation> rfidTagObservations = GetRangeFromQueue(start, stop).ToList();
            // Group the observations by epc, but only the ones above minimum rssi
            List<ReadPointObservation> observationsToProcess = FilterObservationsByMinimumRssi(rfidTagObservations)
                .ToList();
            // When enabled, filter observations by the tid values
            if (enableTidFilteredObservations)
            {
                observationsToProcess = observationsToProcess.Where(observation => observation.Tid != null).ToList();
            }
            Dictionary<RfidTag, List<ReadPointObservation>> observationsPerRfidTag = observationsToProcess
                .Select(observation => new ValueTuple<RfidTag, ReadPointObservation>(new RfidTag(observation.Epc, observation.Tid, observation.UserMemory), observation))
                .GroupBy(t => t.Item1)
                .ToDictionary(
                    groupingOuter => groupingOuter.Key,
                    grouping => grouping.Select(g => g.Item2).ToList());
            IEnumerable<RfidTag> rfidTags = observationsPerRfidTag.Keys;
            ReadPointAction readPointAction = new()
            {
                Timestamp = stop,
                Type = ReadPointActionType.RfidSummary,
                TriggerId = triggerId,
                Rfid = new RfidActionParameters
                {
                    Primary = CalculatePrimary(observationsPerRfidTag),
                    RfidTags = rfidTags, Epcs = rfidTags.Select(rfidTag => rfidTag.Epc)
                }
            };
            actionProcessor.WriteAction(readPointAction);
        }
#pragma warning disable CA1031
        catch (Exception exc)
        {
            Log.Error(exc, "Exception in OnRfidDisabled");
        }
#pragma warning restore CA1031
    }
}
