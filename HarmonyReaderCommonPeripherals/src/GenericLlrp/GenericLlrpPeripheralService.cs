/*
 * Drives an LLRP reader over the transport. Connect waits for the reader's connection-attempt
 * notification, reads capabilities into the power and sensitivity tables, sets keepalives and
 * event notifications, and deletes every existing spec. Requests go through
 * SendAndReceiveSpecificMessage, which registers a completion source under the message id in
 * pendingRequests; the background receive loop completes it for any reply that is not a keepalive,
 * report or event notification. ROSpec 1 exists only after ApplySettings adds and enables it, and
 * RfidStartReading and RfidStopReading start and stop it. RfidAccess adds a one-shot AccessSpec on
 * that ROSpec, keeps its trigger id until the result arrives in a report, and starts the ROSpec
 * itself when reading is off.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HarmonyCommon.Extensions;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Extensions;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AccessOperation;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceConfiguration;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp;

/// <summary>
/// Base for LLRP readers: a background loop reads every message, answers keepalives, turns tag
/// reports into observations and access results, and hands each other reply to the request that
/// carries the same message id. Reading runs through one ROSpec (id 1) built from the settings.
/// </summary>
public abstract class GenericLlrpPeripheralService : GenericPeripheralService, IPeripheralRfidInterface, IPeripheralGpioInterface
{
    /// <summary>
    /// Logger tagged with this class as its source context; inside the class it hides the static
    /// Serilog.Log.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext<GenericLlrpPeripheralService>();

    /// <summary>
    /// Milliseconds allowed for the connection-attempt notification in Connect and for each reply
    /// in SendAndReceiveSpecificMessage.
    /// </summary>
    private const int ResponseTimeout = 10000;
    /// <summary>
    /// Sent in Connect as the periodic keepalive trigger; the receive loop acknowledges each
    /// KEEPALIVE the reader then sends.
    /// </summary>
    private const uint KeepaliveIntervalInMilliseconds = 10000;
    /// <summary>
    /// The only ROSpec used: ApplySettings deletes and re-adds it, reading starts and stops it, and
    /// every AccessSpec is bound to it.
    /// </summary>
    private const uint RoSpecIdentifier = 1;

    /// <summary>
    /// Message id to the request waiting for its reply; filled and emptied by
    /// SendAndReceiveSpecificMessage, completed by the receive loop and cancelled in bulk by
    /// Disconnect.
    /// </summary>
    private readonly ConcurrentDictionary<uint, TaskCompletionSource<LlrpMessage>> pendingRequests = new();
    /// <summary>
    /// AccessSpec id to the trigger id passed to RfidAccess; an entry lives from just before
    /// AddAccessSpec until its result is reported or the spec is refused, and Connect clears the
    /// map.
    /// </summary>
    private readonly ConcurrentDictionary<uint, string> accessSpecTriggerIds = new();
    /// <summary>
    /// Replaced on each Connect and completed by the first ConnectionAttemptEvent the reader sends.
    /// </summary>
    private TaskCompletionSource<ConnectionAttemptEventParameter>? connectionAttemptEvent;
    private CancellationTokenSource? receiveCancellationTokenSource;
    private Task? receiveTask;
    /// <summary>
    /// Incremented with Interlocked, so concurrent RfidAccess calls get distinct ids, starting at
    /// 1.
    /// </summary>
    private uint lastAccessSpecId;
    /// <summary>
    /// True while ROSpec 1 runs only because RfidAccess started it; StopRoSpecStartedForAccess then
    /// stops it once no access is pending.
    /// </summary>
    private bool roSpecStartedForAccess;

    /// <summary>
    /// Antenna count and power range come from ProcessCapabilities on each connect.
    /// </summary>
    public RfidCapabilities RfidCapabilities { get; } = new();
    /// <summary>
    /// GPI and GPO counts from the general device capabilities; zero when the reader reports no
    /// GPIO support.
    /// </summary>
    public GpioCapabilities GpioCapabilities { get; } = new();
    /// <summary>
    /// Follows successful START_ROSPEC and STOP_ROSPEC replies and is reset on connect and
    /// disconnect; a ROSpec run for an access alone leaves it false.
    /// </summary>
    public bool RfidEnabled { get; private set; }

    /// <summary>
    /// Transmit power index → dBm, from the reader's capabilities.
    /// </summary>
    protected Dictionary<ushort, decimal> OutputPowerTable { get; } = new();

    /// <summary>
    /// Receive sensitivity index → the reader's raw sensitivity value.
    /// </summary>
    protected Dictionary<ushort, decimal> ReceiveSensitivityTable { get; } = new();

    /// <summary>
    /// Copied from the LLRP capabilities on connect; false when the reader sends none.
    /// </summary>
    protected bool CanDoTagInventoryStateAwareSingulation { get; private set; }

    /// <summary>
    /// Raised after each keepalive has been acknowledged.
    /// </summary>
    protected event Action? OnKeepAliveReceived;

    /// <summary>
    /// Raised once per RO_ACCESS_REPORT with the tags seen while reading is on.
    /// </summary>
    public event Action<List<ReadPointObservation>>? OnObservations;
    /// <summary>
    /// Raised per OpSpec result with the trigger id that RfidAccess stored for the AccessSpec.
    /// </summary>
    public event Action<DateTime, string, RfidAccessResultParameters>? OnRfidAccessResult;
    public event Action<DateTime, RfidEnabledParameters>? OnRfidEnabledChanged;
    public event Action<AntennaConnectionStatus>? OnAntennaConnectionStatusChange;
    /// <summary>
    /// Raised with a one-element list for each GPI event the reader reports.
    /// </summary>
    public event Action<List<GpioState>>? OnGpiChange;

    public event Action<DateTime, RfidStartReadingResultParameters> OnCannotStartReadingBecauseCharging
    {
        // Handlers are dropped; this class does not raise this event.
        add { }
        remove { }
    }

    protected GenericLlrpPeripheralService(ITransport transport) : base(transport)
    {
    }

    /// <summary>
    /// Order matters: the receive loop must run before waiting for the notification, the
    /// capabilities fill the power table used by GetAntennaConfiguration, and the specs are deleted
    /// last.
    /// </summary>
    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        try
        {
            // A fresh source per attempt, so only a notification of this connection can complete
            // it.
            connectionAttemptEvent = new TaskCompletionSource<ConnectionAttemptEventParameter>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            // Messages built before the reader's first notification still need a valid version.
            if (LlrpMessage.SupportedVersion == 0)
                LlrpMessage.SupportedVersion = VersionEnum.LlrpV101;

            // A false result returns before the receive loop is started.
            if (!await base.Connect(cancellationToken))
                return false;

            receiveCancellationTokenSource = new CancellationTokenSource();
            // Started before the wait below, as the connection notification reaches
            // connectionAttemptEvent only through this loop.
            receiveTask = ReceiveMessagesInBackground(receiveCancellationTokenSource.Token);

            // The reader announces itself first; anything other than success means another client
            // holds the connection.
            var connectionAttempt = await connectionAttemptEvent.Task.WaitAsync(
                TimeSpan.FromMilliseconds(ResponseTimeout), cancellationToken);
            // Only a success status continues; a time-out throws into the catch below instead.
            if (connectionAttempt.Status != StatusEnum.Success)
            {
                Log.Warning("Reader refused the connection: {Status}", connectionAttempt.Status);
                await Disconnect(cancellationToken);
                return false;
            }

            // An error reply or an unexpected type yields null, which throws here and ends in the
            // catch.
            var capabilities = await SendAndReceiveSpecificMessage<GetReaderCapabilitiesResponseMesssage>(
                new GetReaderCapabilitiesMessage { RequestedData = RequestedDataCapabilitiesEnum.All }, cancellationToken)
                ?? throw new InvalidOperationException("No reader capabilities received");
            // Has to come before ApplySettings builds antenna configurations, which read
            // OutputPowerTable.
            ProcessCapabilities(capabilities);

            // The reply is not checked; a refusal is only logged by SendAndReceiveSpecificMessage.
            // Events and reports are not held for a later reconnect.
            await SendAndReceiveSpecificMessage<SetReaderConfigResponseMessage>(new SetReaderConfigMessage
            {
                KeepaliveSpec = new KeepaliveSpecParameter
                {
                    KeepaliveTriggerType = KeepaliveTriggerTypeEnum.Periodic,
                    PeriodicTriggerValue = (int)KeepaliveIntervalInMilliseconds
                },
                ReaderEventNotificationSpec = new ReaderEventNotificationSpecParameter
                {
                    EventNotificationSpecTable = new[]
                        {
                            EventTypeEnum.GpiEvent, EventTypeEnum.RoSpecEvent, EventTypeEnum.ReaderExceptionEvent,
                            EventTypeEnum.AntennaEvent
                        }
                        .Select(e => new EventNotificationStateParameter { EventType = e, NotificationState = true })
                        .ToList()
                },
                EventsAndReports = new EventsAndReportsParameter { HoldEventsAndReportsUponReconnect = false }
            }, cancellationToken);

            // Specs left by an earlier client would otherwise run alongside ours.
            await SendAndReceiveSpecificMessage<DeleteAccessSpecResponseMessage>(
                new DeleteAccessSpecMessage { AccessSpecId = 0 }, cancellationToken);
            // Id 0 addresses every ROSpec, so ROSpec 1 has to be added again by ApplySettings
            // before reading can start.
            await SendAndReceiveSpecificMessage<DeleteRoSpecResponseMessage>(
                new DeleteRoSpecMessage { RoSpecId = 0 }, cancellationToken);

            // No ROSpec or AccessSpec survives the deletes above, so the local state starts clean.
            RfidEnabled = false;
            accessSpecTriggerIds.Clear();
            Log.Information("LLRP reader connected");
            return true;
        }
        catch (Exception ex)
        {
            // Any exception, time-outs included, disconnects, which also stops the receive loop if
            // it was started.
            Log.Error(ex, "Error connecting to LLRP reader");
            await Disconnect(cancellationToken);
            return false;
        }
    }

    /// <summary>
    /// Fills the capability objects and lookup tables; without general capabilities the antenna and
    /// GPIO counts and the sensitivity table keep their earlier contents.
    /// </summary>
    private void ProcessCapabilities(GetReaderCapabilitiesResponseMesssage capabilities)
    {
        var general = capabilities.GeneralDeviceCapabilities;
        if (general != null)
        {
            RfidCapabilities.AntennaCount = general.MaximumNumberOfAntennasSupported;
            GpioCapabilities.GpiCount = general.GpioSupport?.NumGpis ?? 0;
            GpioCapabilities.GpoCount = general.GpioSupport?.NumGpos ?? 0;

            // Cleared before refilling so entries of an earlier connection are not mixed in; a
            // repeated index keeps its last value.
            ReceiveSensitivityTable.Clear();
            foreach (var entry in general.ReceiveSensitivityTable ?? new())
                ReceiveSensitivityTable[entry.Index] = entry.ReceiveSensitivityValue;
        }

        CanDoTagInventoryStateAwareSingulation =
            capabilities.LlrpCapabilities?.CanDoTagInventoryStateAwareSingulation ?? false;

        // Transmit power values are dBm × 100.
        OutputPowerTable.Clear();
        // For example a TransmitPowerValue of 3150 becomes 31.5 dBm; a repeated index keeps its
        // last value.
        foreach (var entry in capabilities.RegulatoryCapabilities?.UhfBandCapabilities?.TransmitPowerTable ?? new())
            OutputPowerTable[entry.Index] = entry.TransmitPowerValue / 100m;

        // With an empty table the power range keeps its earlier values, and
        // GetAntennaConfiguration sends no transmitter settings.
        if (OutputPowerTable.Count > 0)
        {
            RfidCapabilities.MinimumOutputPowerInDbm = OutputPowerTable.Values.Min();
            RfidCapabilities.MaximumOutputPowerInDbm = OutputPowerTable.Values.Max();
        }
    }

    /// <summary>
    /// The loop is awaited first so it can no longer complete a request while the pending requests
    /// are cancelled.
    /// </summary>
    protected override async Task Disconnect(CancellationToken cancellationToken)
    {
        receiveCancellationTokenSource?.Cancel();
        if (receiveTask != null)
            await receiveTask;
        receiveTask = null;

        // Waiting callers then get a TaskCanceledException instead of waiting out ResponseTimeout.
        foreach (var pendingRequest in pendingRequests.Values)
            pendingRequest.TrySetCanceled();
        pendingRequests.Clear();

        // No OnRfidEnabledChanged is raised for this reset.
        RfidEnabled = false;
        await base.Disconnect(cancellationToken);
    }

    /// <summary>
    /// Sends the message and waits for the reply with the same message id. Returns null when the
    /// reader answers with an ERROR_MESSAGE or another type; throws on a time-out.
    /// </summary>
    protected async Task<T?> SendAndReceiveSpecificMessage<T>(LlrpMessage message, CancellationToken cancellationToken)
        where T : LlrpMessage
    {
        // RunContinuationsAsynchronously keeps the caller's continuation off the receive loop,
        // which completes this source.
        var reply = new TaskCompletionSource<LlrpMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Registered before the write so a reply that comes at once already finds its entry; an
        // entry with the same id is replaced.
        pendingRequests[message.MessageId] = reply;
        try
        {
            await Transport!.WriteToTransmitChannel(message.GetByteArray(), cancellationToken);
            // A TimeoutException leaves this method after ResponseTimeout; the finally still
            // removes the entry.
            var received = await reply.Task.WaitAsync(TimeSpan.FromMilliseconds(ResponseTimeout), cancellationToken);

            switch (received)
            {
                // ERROR_MESSAGE replies reach this request because the loop routes them by message
                // id like any other reply.
                case ErrorMessage errorMessage:
                    Log.Warning("Reader answered {MessageType} with an error: {StatusCode} {Description}",
                        message.MessageType, errorMessage.LlrpStatus?.StatusCode,
                        errorMessage.LlrpStatus?.ErrorDescription);
                    return null;
                case T typedMessage:
                    // A typed reply with a failing status is still returned after the warning;
                    // callers decide with IsSuccess.
                    if (typedMessage is LlrpResponseMessage { LlrpStatus: { StatusCode: not StatusCodeEnum.MSuccess } status })
                        Log.Warning("Reader answered {MessageType} with status {StatusCode} {Description}",
                            message.MessageType, status.StatusCode, status.ErrorDescription);
                    return typedMessage;
                default:
                    Log.Warning("Expected {Expected} but received {Received}", typeof(T).Name, received.MessageType);
                    return null;
            }
        }
        finally
        {
            // Removed on every outcome, so a late reply finds no entry and is only logged at debug
            // level.
            pendingRequests.TryRemove(message.MessageId, out _);
        }
    }

    /// <summary>
    /// False for a null reply or a missing status as well as for any status other than success.
    /// </summary>
    private static bool IsSuccess(LlrpResponseMessage? response) =>
        response?.LlrpStatus?.StatusCode == StatusCodeEnum.MSuccess;

    /// <summary>
    /// Parses one message per pass; keepalives, reports and event notifications are handled here,
    /// and any other message completes the request with its id.
    /// </summary>
    private async Task ReceiveMessagesInBackground(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // Errors raised while parsing are outside the inner try and end the loop.
                var message = await LlrpMessage.ParseFromChannel(Transport!.ReceiveChannelReader, cancellationToken);
                // One failing message or subclass hook must not end the loop.
                try
                {
                    switch (message)
                    {
                        // Null is skipped and the loop reads on.
                        case null:
                            break;
                        case KeepAliveMessage keepAlive:
                            // The acknowledgement reuses the keepalive's message id and is written
                            // directly, as no reply to it is awaited.
                            await Transport.WriteToTransmitChannel(
                                new KeepAliveAckMessage { MessageId = keepAlive.MessageId }.GetByteArray(),
                                cancellationToken);
                            OnKeepAliveReceived?.Invoke();
                            break;
                        case RoAccessReportMessage report:
                            // Runs on this loop, so report processing must not wait for a reply
                            // that this loop would have to deliver.
                            ProcessRoAccessReport(report);
                            break;
                        case ReaderEventNotificationMessage notification:
                            OnReaderEventNotificationReceivedHandler(notification);
                            break;
                        default:
                            // A reply with no waiting request, such as one that came after its
                            // time-out, is dropped.
                            if (pendingRequests.TryGetValue(message.MessageId, out var pendingRequest))
                                pendingRequest.TrySetResult(message);
                            else
                                Log.Debug("Unrequested {MessageType} with id {MessageId}", message.MessageType, message.MessageId);
                            break;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Any OperationCanceledException, also one from a handler, passes the inner
                    // catch and ends the loop.
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error handling {MessageType}", message?.MessageType);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation from Disconnect or DisposeAsync is the normal way out.
            Log.Information("Receiving LLRP messages canceled");
        }
        catch (Exception ex)
        {
            // The loop is not restarted here; replies are no longer delivered until the next
            // connect.
            Log.Error(ex, "Receiving LLRP messages ended");
        }
    }

    /// <summary>
    /// Each TagReportData becomes either access results or an observation; a failing entry is
    /// logged and skipped, and the observations of one report are raised together.
    /// </summary>
    private void ProcessRoAccessReport(RoAccessReportMessage report)
    {
        var observations = new List<ReadPointObservation>();
        foreach (var tagReportData in report.InventoryAccessReportData ?? new())
        {
            try
            {
                var observation = ProcessTagReportData(tagReportData);
                var opSpecResults = GetOpSpecResultList(tagReportData);

                // An entry counts as an access result only when it carries an AccessSpec id and at
                // least one OpSpec result; otherwise it is treated as a plain tag.
                if (tagReportData.AccessSpecId is { } accessSpecId && opSpecResults.Count > 0)
                {
                    // Removed before the results are raised, so StopRoSpecStartedForAccess sees an
                    // empty map after the last pending access; an unknown id leaves triggerId
                    // null.
                    accessSpecTriggerIds.TryRemove(accessSpecId.AccessSpecId, out var triggerId);
                    foreach (var opSpecResult in opSpecResults)
                    {
                        // Results the conversion does not handle come back null and raise nothing.
                        if (ConvertOpSpecResultToAction(observation, triggerId, opSpecResult) is { } result)
                            OnRfidAccessResult?.Invoke(DateTime.UtcNow, triggerId!, result);
                    }

                    // Tags reported for an access are not also sent as observations.
                    StopRoSpecStartedForAccess();
                }
                else if (observation != null && RfidEnabled)
                {
                    // Only while reading is on; tags seen while the ROSpec runs for an access
                    // alone are dropped.
                    observations.Add(observation);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error processing tag report data");
            }
        }

        // No event for a report without observations.
        if (observations.Count > 0)
            OnObservations?.Invoke(observations);
    }

    /// <summary>
    /// The ROSpec that RfidAccess started while reading was off is stopped again once the last
    /// pending access has its result.
    /// </summary>
    private void StopRoSpecStartedForAccess()
    {
        // Nothing to do when reading was started by the caller, another access is still pending,
        // or the ROSpec was not started for an access.
        if (!roSpecStartedForAccess || RfidEnabled || !accessSpecTriggerIds.IsEmpty)
            return;

        // Cleared before sending so a further report cannot send a second stop.
        roSpecStartedForAccess = false;
        // Not awaited: this runs on the receive loop, which has to stay free to deliver the
        // StopRoSpec reply; only a faulted send is logged.
        _ = SendAndReceiveSpecificMessage<StopRoSpecResponseMessage>(
                new StopRoSpecMessage { RoSpecId = RoSpecIdentifier }, RunCancellationToken)
            .ContinueWith(t => Log.Warning(t.Exception, "Error stopping ROSpec after access"),
                TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Handles the events of one notification in turn; subclasses can override it, and event types
    /// not listed are ignored here.
    /// </summary>
    internal virtual void OnReaderEventNotificationReceivedHandler(ReaderEventNotificationMessage readerEventNotificationMessage)
    {
        foreach (var eventParameter in readerEventNotificationMessage.ReaderEventNotificationData?.Events ?? new())
        {
            switch (eventParameter)
            {
                case ConnectionAttemptEventParameter connectionAttempt:
                    // Later messages take the protocol version of the reader's notification
                    // header.
                    LlrpMessage.SupportedVersion = readerEventNotificationMessage.Version;
                    // TrySetResult ignores any notification after the first one of a connection.
                    connectionAttemptEvent?.TrySetResult(connectionAttempt);
                    break;
                case ConnectionCloseEventParameter:
                    Log.Information("Reader closes the connection");
                    // Not awaited: Disconnect waits for this receive loop to end.
                    _ = Disconnect();
                    break;
                case GpiEventParameter gpiEvent:
                    // The port and new level are passed on as reported.
                    OnGpiChange?.Invoke(new List<GpioState> { new(gpiEvent.GpiPortNumber, gpiEvent.GpiEvent) });
                    break;
                case AntennaEventParameter antennaEvent:
                    // Connected is true only for AntennaConnected events.
                    OnAntennaConnectionStatusChange?.Invoke(new AntennaConnectionStatus
                    {
                        Id = antennaEvent.AntennaId,
                        Connected = antennaEvent.EventType == AntennaEventEventTypeEnum.AntennaConnected
                    });
                    break;
            }
        }
    }

    /// <summary>
    /// Returns null for a report without an EPC.
    /// </summary>
    internal virtual ReadPointObservation? ProcessTagReportData(TagReportDataParameter tagReportData)
    {
        // A full EPCData value is preferred over the EPC-96 form; with neither the entry yields no
        // observation.
        var epcBytes = tagReportData.EpcData?.Epc ?? tagReportData.Epc96?.Epc96;
        if (epcBytes == null)
            return null;

        // The PC word is present because the ROSpec's report spec enables PC bits; without it the
        // Epc carries no PcWord.
        var pcWord = tagReportData.AirProtocolTagData?.OfType<C1G2PcParameter>().FirstOrDefault();
        // Antenna and RSSI stay null when not reported; the time falls back to receipt when no
        // first-seen timestamp came.
        return new ReadPointObservation
        {
            Epc = pcWord != null
                ? new Epc(epcBytes.ToHexString(), new PcWord(pcWord.PcBits))
                : new Epc(epcBytes.ToHexString()),
            Antenna = tagReportData.AntennaId?.AntennaId,
            Rssi = tagReportData.PeakRssi?.PeakRssi,
            Timestamp = tagReportData.FirstSeenTimestampUtc?.UtcTimestamp ?? DateTime.UtcNow
        };
    }

    /// <summary>
    /// Empty, not null, when there are no results, so callers can test Count.
    /// </summary>
    internal virtual List<LlrpParameter> GetOpSpecResultList(TagReportDataParameter? tagReportData) =>
        tagReportData?.OpSpecResultList?.Cast<LlrpParameter>().ToList() ?? new List<LlrpParameter>();

    /// <summary>
    /// Converts the C1G2 read, write and kill results; returns null for anything else, which the
    /// subclasses rely on for their vendor results.
    /// </summary>
    internal virtual RfidAccessResultParameters? ConvertOpSpecResultToAction(ReadPointObservation? observation,
        string? triggerId, LlrpParameter opSpecResult)
    {
        // Unlisted enum values map to Unknown; AccessedEpc is null when the entry had no EPC.
        switch (opSpecResult)
        {
            case C1G2ReadOpSpecResultParameter read:
                return new RfidAccessResultParameters
                {
                    AccessedEpc = observation?.Epc,
                    Operation = RfidAccessOperationType.Read,
                    Result = read.Result switch
                    {
                        C1G2ReadOpSpecResultEnum.Success => RfidAccessResultType.Success,
                        C1G2ReadOpSpecResultEnum.NonspecificTagError => RfidAccessResultType.TagNonSpecificError,
                        C1G2ReadOpSpecResultEnum.NoResponseFromTag => RfidAccessResultType.ReaderNoResponseFromTagError,
                        C1G2ReadOpSpecResultEnum.NonspecificReaderError => RfidAccessResultType.ReaderNonSpecificError,
                        C1G2ReadOpSpecResultEnum.MemoryOverrunError => RfidAccessResultType.TagMemoryOverrunError,
                        C1G2ReadOpSpecResultEnum.MemoryLockedError => RfidAccessResultType.TagMemoryLockedError,
                        C1G2ReadOpSpecResultEnum.IncorrectPasswordError => RfidAccessResultType.ReaderIncorrectPasswordError,
                        _ => RfidAccessResultType.Unknown
                    }
                };
            case C1G2WriteOpSpecResultParameter write:
                return new RfidAccessResultParameters
                {
                    AccessedEpc = observation?.Epc,
                    Operation = RfidAccessOperationType.Write,
                    Result = write.Result switch
                    {
                        C1G2WriteOpSpecResultEnum.Success => RfidAccessResultType.Success,
                        C1G2WriteOpSpecResultEnum.TagMemoryOverrunError => RfidAccessResultType.TagMemoryOverrunError,
                        C1G2WriteOpSpecResultEnum.TagMemoryLockedError => RfidAccessResultType.TagMemoryLockedError,
                        C1G2WriteOpSpecResultEnum.InsufficientPower => RfidAccessResultType.TagInsufficientPowerError,
                        C1G2WriteOpSpecResultEnum.NonspecificTagError => RfidAccessResultType.TagNonSpecificError,
                        C1G2WriteOpSpecResultEnum.NoResponseFromTag => RfidAccessResultType.ReaderNoResponseFromTagError,
                        C1G2WriteOpSpecResultEnum.NonspecificReaderError => RfidAccessResultType.ReaderNonSpecificError,
                        C1G2WriteOpSpecResultEnum.IncorrectPasswordError => RfidAccessResultType.ReaderIncorrectPasswordError,
                        _ => RfidAccessResultType.Unknown
                    }
                };
            case C1G2KillOpSpecResultParameter kill:
                return new RfidAccessResultParameters
                {
                    AccessedEpc = observation?.Epc,
                    Operation = RfidAccessOperationType.Kill,
                    Result = kill.Result switch
                    {
                        C1G2KillOpSpecResultEnum.Success => RfidAccessResultType.Success,
                        C1G2KillOpSpecResultEnum.ZeroKillPasswordError => RfidAccessResultType.TagZeroKillPasswordError,
                        C1G2KillOpSpecResultEnum.InsufficientPower => RfidAccessResultType.TagInsufficientPowerError,
                        C1G2KillOpSpecResultEnum.NonspecificTagError => RfidAccessResultType.TagNonSpecificError,
                        C1G2KillOpSpecResultEnum.NoResponseFromTag => RfidAccessResultType.ReaderNoResponseFromTagError,
                        C1G2KillOpSpecResultEnum.NonspecificReaderError => RfidAccessResultType.ReaderNonSpecificError,
                        C1G2KillOpSpecResultEnum.IncorrectPasswordError => RfidAccessResultType.ReaderIncorrectPasswordError,
                        _ => RfidAccessResultType.Unknown
                    }
                };
            // Null tells ProcessRoAccessReport to raise nothing for this result.
            default:
                return null;
        }
    }

    /// <summary>
    /// Read, write (a raw memory write, or the EPC from word 2 of the EPC bank) and kill, with
    /// OpSpec ids 1..n in that order.
    /// </summary>
    internal virtual List<LlrpParameter> GetOpSpecParameters(RfidAccessParameters rfidAccessParameters)
    {
        // OpSpec ids follow the order of adding: read, raw write, EPC write and kill give ids 1 to
        // 4, while read and kill alone give 1 and 2.
        var opSpecs = new List<LlrpParameter>();
        // A missing or empty access password becomes 0.
        var accessPassword = string.IsNullOrEmpty(rfidAccessParameters.AccessPassword)
            ? 0
            : rfidAccessParameters.AccessPassword.ToUInt();

        if (rfidAccessParameters.Read is { } read)
        {
            opSpecs.Add(new C1G2ReadParameter
            {
                OpSpecId = (ushort)(opSpecs.Count + 1),
                AccessPassword = accessPassword,
                Mb = ToMemoryBankEnum(read.MemoryBank),
                WordPointer = read.WordPointer,
                WordCount = read.WordCount
            });
        }

        // PeripheralManager turns EPC and password writes into this raw memory write.
        if (rfidAccessParameters.Write?.Custom is { Data: not null } custom)
        {
            opSpecs.Add(new C1G2WriteParameter
            {
                OpSpecId = (ushort)(opSpecs.Count + 1),
                AccessPassword = accessPassword,
                Mb = ToMemoryBankEnum(custom.MemoryBank),
                WordPointer = custom.WordPointer,
                WriteData = custom.Data.ToWordList()
            });
        }

        // Word 2 is the first EPC word, after the CRC and PC words of the EPC bank.
        if (rfidAccessParameters.Write?.Epc is { } epc)
        {
            opSpecs.Add(new C1G2WriteParameter
            {
                OpSpecId = (ushort)(opSpecs.Count + 1),
                AccessPassword = accessPassword,
                Mb = MemoryBankEnum.Epc,
                WordPointer = 2,
                WriteData = epc.Hexadecimal.ToWordList()
            });
        }

        // A missing or empty kill password becomes 0.
        if (rfidAccessParameters.Kill != null)
        {
            opSpecs.Add(new C1G2KillParameter
            {
                OpSpecId = (ushort)(opSpecs.Count + 1),
                KillPassword = string.IsNullOrEmpty(rfidAccessParameters.KillPassword)
                    ? 0
                    : rfidAccessParameters.KillPassword.ToUInt()
            });
        }

        // An empty list makes RfidAccess report the access as failed without sending it.
        return opSpecs;
    }

    /// <summary>
    /// Any other bank, Epc included, maps to the EPC bank.
    /// </summary>
    private static MemoryBankEnum ToMemoryBankEnum(MemoryBank memoryBank) => memoryBank switch
    {
        MemoryBank.Reserved => MemoryBankEnum.Reserved,
        MemoryBank.Tid => MemoryBankEnum.Tid,
        MemoryBank.User => MemoryBankEnum.User,
        _ => MemoryBankEnum.Epc
    };

    /// <summary>
    /// Added disabled with null start and stop triggers, so it runs only between START_ROSPEC and
    /// STOP_ROSPEC; a report follows every single tag (N = 1) and carries the fields that
    /// ProcessTagReportData and ProcessRoAccessReport read, the AccessSpec id included.
    /// </summary>
    internal virtual RoSpecParameter GetRoSpecParameter(uint roSpecId, SettingsRoot settings)
    {
        return new RoSpecParameter
        {
            RoSpecId = roSpecId,
            Priority = 0,
            CurrentState = CurrentStateEnum.Disabled,
            RoBoundarySpec = new RoBoundarySpecParameter
            {
                RoSpecStartTrigger = new RoSpecStartTriggerParameter
                    { RoSpecStartTriggerType = RoSpecStartTriggerTypeEnum.Null },
                RoSpecStopTrigger = new RoSpecStopTriggerParameter
                    { RoSpecStopTriggerType = RoSpecStopTriggerTypeEnum.Null }
            },
            ListOfSpecs = GetListOfSpecParameters(settings),
            RoReportSpec = new RoReportSpecParameter
            {
                RoReportTrigger = RoReportTriggerEnum.UponNTagReportDataParametersOrEndOfAiSpecOrEndOfRfSurveySpec,
                N = 1,
                ReportContents = new TagReportContentSelectorParameter
                {
                    EnableAntennaId = true,
                    EnablePeakRssi = true,
                    EnableChannelIndex = true,
                    EnableFirstSeenTimestamp = true,
                    EnableTagSeenCount = true,
                    EnableAccessSpecId = true,
                    AirProtocolSpecificEpcMemorySelector = new List<AirProtocolSpecificEpcMemorySelectorParameter>
                    {
                        new C1G2EpcMemorySelectorParameter { EnablePcBits = true }
                    }
                }
            }
        };
    }

    /// <summary>
    /// One AiSpec over the enabled antennas (or all, id 0) that runs until the ROSpec stops.
    /// </summary>
    internal virtual List<LlrpParameter> GetListOfSpecParameters(SettingsRoot settings)
    {
        // Only antennas with Enabled set to true count; null settings give none.
        var enabledAntennas = settings?.Rfid?.Antennae?.Where(a => a.Enabled == true).ToList()
                              ?? new List<SettingsRfidAntenna>();

        // Without enabled antennas one configuration for antenna 0 carries the reader-wide
        // settings.
        var antennaConfigurations = enabledAntennas.Count > 0
            ? enabledAntennas.Select(a => GetAntennaConfiguration(settings!, a)).ToList()
            : new List<AntennaConfigurationParameter> { GetAntennaConfiguration(settings!) };

        return new List<LlrpParameter>
        {
            new AiSpecParameter
            {
                // Antenna id 0 stands for all antennas of the reader.
                AntennaIds = enabledAntennas.Count > 0
                    ? enabledAntennas.Select(a => (ushort)a.AntennaId).ToList()
                    : new List<ushort> { 0 },
                AiSpecStopTrigger = new AiSpecStopTriggerParameter
                    { AiSpecStopTriggerType = AiSpecStopTriggerTypeEnum.Null },
                InventoryParameterSpecs = new List<InventoryParameterSpecParameter>
                {
                    new()
                    {
                        // One inventory spec, id 1, holds the configuration of every antenna.
                        InventoryParameterSpecId = 1,
                        ProtocolId = ProtocolIdEnum.EpcGlobalClass1Gen2,
                        AntennaConfiguration = antennaConfigurations
                    }
                }
            }
        };
    }

    /// <summary>
    /// Session and population in a single C1G2InventoryCommand, and the transmit power index
    /// closest to the antenna's (else the reader-wide, else the highest) power.
    /// </summary>
    internal virtual AntennaConfigurationParameter GetAntennaConfiguration(SettingsRoot settings,
        SettingsRfidAntenna? settingsAntenna = null)
    {
        var settingsRfid = settings?.Rfid;
        // Unset or Session1 gives session 1.
        var session = settingsRfid?.Session switch
        {
            Session.Session0 => (ushort)0,
            Session.Session2 => (ushort)2,
            Session.Session3 => (ushort)3,
            _ => (ushort)1
        };

        var antennaConfiguration = new AntennaConfigurationParameter
        {
            AntennaId = (ushort)(settingsAntenna?.AntennaId ?? 0),
            AirProtocolInventoryCommandSettings = new List<AirProtocolInventoryCommandParameter>
            {
                new C1G2InventoryCommandParameter
                {
                    // The tag population defaults to 30 when no estimate is set; the transit time
                    // is 0.
                    C1G2SingulationControl = new C1G2SingulationControlParameter
                    {
                        Session = new LlrpTwoBits(session),
                        TagPopulation = (ushort)(settingsRfid?.TagPopulationEstimate ?? 30),
                        TagTransitTime = 0
                    }
                }
            }
        };

        // Without a power table no transmitter settings are sent.
        if (OutputPowerTable.Count > 0)
        {
            // Falls back from the antenna's power to the reader-wide power to the highest table
            // value, then passes ValidateOutputPower.
            var outputPower = ValidateOutputPower(RfidCapabilities,
                settingsAntenna?.OutputPower ?? settingsRfid?.OutputPower ?? OutputPowerTable.Values.Max());
            // Picks the index with the smallest distance to the power: a table of 10, 20 and 30
            // dBm and 24 dBm give distances 14, 4 and 6, so the 20 dBm index. Hop table and
            // channel index are fixed at 1.
            antennaConfiguration.RfTransmitterSettings = new RfTransmitterParameter
            {
                HopTableId = 1,
                ChannelIndex = 1,
                TransmitPower = OutputPowerTable.OrderBy(p => Math.Abs(p.Value - outputPower)).First().Key
            };
        }

        return antennaConfiguration;
    }

    /// <summary>
    /// Replaces ROSpec 1 with one built from the settings, and restarts it when it was running.
    /// </summary>
    public override async Task ApplySettings(SettingsRoot settings)
    {
        // Settings given while disconnected do nothing here.
        if (ConnectionState != ConnectionStateEnum.Connected)
            return;

        // Deleting the ROSpec stops it, also when it runs only for a pending access.
        var wasRunning = RfidEnabled || roSpecStartedForAccess;
        // The reply is not checked, so a missing ROSpec only leads to a logged status.
        await SendAndReceiveSpecificMessage<DeleteRoSpecResponseMessage>(
            new DeleteRoSpecMessage { RoSpecId = RoSpecIdentifier }, RunCancellationToken);

        var added = await SendAndReceiveSpecificMessage<AddRoSpecResponseMessage>(
            new AddRoSpecMessage { RoSpec = GetRoSpecParameter(RoSpecIdentifier, settings) }, RunCancellationToken);
        // On refusal the method ends before enabling, and ROSpec 1 stays deleted.
        if (!IsSuccess(added))
        {
            Log.Warning("ROSpec from the settings was not accepted");
            return;
        }

        // Enabled so START_ROSPEC can run it.
        await SendAndReceiveSpecificMessage<EnableRoSpecResponseMessage>(
            new EnableRoSpecMessage { RoSpecId = RoSpecIdentifier }, RunCancellationToken);

        if (wasRunning)
        {
            // Restarts an access-only run too, which keeps roSpecStartedForAccess accurate.
            await SendAndReceiveSpecificMessage<StartRoSpecResponseMessage>(
                new StartRoSpecMessage { RoSpecId = RoSpecIdentifier }, RunCancellationToken);
        }
    }

    public async Task RfidStartReading()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
            return;

        try
        {
            // Taken before the request, so the event reports when the start was asked for.
            var timestamp = DateTime.UtcNow;
            var started = await SendAndReceiveSpecificMessage<StartRoSpecResponseMessage>(
                new StartRoSpecMessage { RoSpecId = RoSpecIdentifier }, RunCancellationToken);
            if (IsSuccess(started))
            {
                RfidEnabled = true;
                // Reading now owns the running ROSpec, so a pending access result no longer stops
                // it.
                roSpecStartedForAccess = false;
                OnRfidEnabledChanged?.Invoke(timestamp, new RfidEnabledParameters { Enabled = true });
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Unable to start RFID reading");
        }
    }

    public async Task RfidStopReading()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
            return;

        try
        {
            var stopped = await SendAndReceiveSpecificMessage<StopRoSpecResponseMessage>(
                new StopRoSpecMessage { RoSpecId = RoSpecIdentifier }, RunCancellationToken);
            // The event fires only when reading was on.
            if (IsSuccess(stopped) && RfidEnabled)
            {
                RfidEnabled = false;
                OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters { Enabled = false });
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Unable to stop RFID reading");
        }
    }

    /// <summary>
    /// Adds and enables an AccessSpec for the target EPC (any tag without one) that runs once on
    /// ROSpec 1; its result comes back in a tag report and is raised with this trigger id.
    /// </summary>
    public async Task RfidAccess(string triggerId, RfidAccessParameters rfidAccessParameters)
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
            return;

        try
        {
            // Ids start at 1 and grow with each call, also for calls that fail.
            var accessSpecId = Interlocked.Increment(ref lastAccessSpecId);
            var targetEpc = rfidAccessParameters.TargetEpc?.Hexadecimal;
            // The target EPC becomes an MSB-first bit array with four bits per hex digit; no
            // target gives an empty pattern.
            var tagData = string.IsNullOrEmpty(targetEpc) ? new BitArray(0) : targetEpc.ToMsbFirstBitArray();

            // Disabled when added and enabled below; OperationCount 1 ends it after one operation.
            // The pattern compares EPC bank bits from 32, past CRC and PC, under a mask of all
            // ones, so an 8-digit target matches bits 32 to 63, and an empty pattern matches any
            // tag.
            var accessSpec = new AccessSpecParameter
            {
                AccessSpecId = accessSpecId,
                AntennaId = 0,
                ProtocolId = ProtocolIdEnum.EpcGlobalClass1Gen2,
                CurrentState = false,
                RoSpecId = RoSpecIdentifier,
                AccessSpecStopTrigger = new AccessSpecStopTriggerParameter
                {
                    AccessSpecStopTriggerType = AccessSpecStopTriggerTypeEnum.OperationCount,
                    OperationCountValue = 1
                },
                AccessCommandOperation = new AccessCommandParameter
                {
                    TagSpec = new C1G2TagSpecParameter
                    {
                        TagPattern1 = new C1G2TargetTagParameter
                        {
                            Mb = MemoryBankEnum.Epc,
                            Match = true,
                            Pointer = 32,
                            TagMask = new BitArray(tagData.Length, true),
                            TagData = tagData
                        }
                    },
                    OpSpec = GetOpSpecParameters(rfidAccessParameters)
                },
                AccessReportSpec = new AccessReportSpecParameter
                {
                    AccessReportTrigger = AccessReportTriggerEnum.WheneverRoReportIsGenerated
                }
            };

            // Without an OpSpec (Authenticate) no result would come, so the access fails here.
            if (accessSpec.AccessCommandOperation.OpSpec.Count == 0)
            {
                OnRfidAccessResult?.Invoke(DateTime.UtcNow, triggerId, new RfidAccessResultParameters
                {
                    AccessedEpc = rfidAccessParameters.TargetEpc,
                    Operation = RfidAccessOperationType.Authenticate,
                    Result = RfidAccessResultType.ReaderNonSpecificError
                });
                return;
            }

            // Stored before the spec is added so a result reported right after enabling already
            // finds its trigger id.
            accessSpecTriggerIds[accessSpecId] = triggerId;
            var added = await SendAndReceiveSpecificMessage<AddAccessSpecResponseMessage>(
                new AddAccessSpecMessage { AccessSpec = accessSpec }, RunCancellationToken);
            // Enabling is only tried after the add succeeded; otherwise enabled stays null and
            // counts as failure.
            var enabled = IsSuccess(added)
                ? await SendAndReceiveSpecificMessage<EnableAccessSpecResponseMessage>(
                    new EnableAccessSpecMessage { AccessSpecId = accessSpecId }, RunCancellationToken)
                : null;
            if (!IsSuccess(enabled))
            {
                // Dropped so a refused spec does not keep StopRoSpecStartedForAccess from stopping
                // the ROSpec.
                accessSpecTriggerIds.TryRemove(accessSpecId, out _);
                Log.Warning("AccessSpec {AccessSpecId} was not accepted", accessSpecId);
                return;
            }

            // The AccessSpec only runs while its ROSpec runs.
            if (!RfidEnabled && !roSpecStartedForAccess)
            {
                // Started once for any number of pending accesses; the flag records whether the
                // start succeeded.
                var started = await SendAndReceiveSpecificMessage<StartRoSpecResponseMessage>(
                    new StartRoSpecMessage { RoSpecId = RoSpecIdentifier }, RunCancellationToken);
                roSpecStartedForAccess = IsSuccess(started);
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Unable to perform RFID access");
        }
    }

    /// <summary>
    /// Antenna id 0 asks for every antenna; an empty list comes back when disconnected or on an
    /// error reply.
    /// </summary>
    public async Task<List<AntennaConnectionStatus>> GetAntennaConnectionStatuses()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
            return new List<AntennaConnectionStatus>();

        var config = await SendAndReceiveSpecificMessage<GetReaderConfigResponseMessage>(new GetReaderConfigMessage
        {
            AntennaId = 0,
            RequestedData = RequestedDataConfigEnum.AntennaProperties
        }, RunCancellationToken);

        return config?.AntennaProperties?
                   .Select(a => new AntennaConnectionStatus { Id = a.AntennaId, Connected = a.AntennaConnected })
                   .ToList()
               ?? new List<AntennaConnectionStatus>();
    }

    public async Task GpoChange(List<GpioState> gpoStates)
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
            return;

        // One SET_READER_CONFIG carries every requested output; the reply is only logged when it
        // fails.
        await SendAndReceiveSpecificMessage<SetReaderConfigResponseMessage>(new SetReaderConfigMessage
        {
            GpoWriteData = gpoStates
                .Select(s => new GpoWriteDataParameter { GpoPortNum = (ushort)s.PortNumber, GpoData = s.Level })
                .ToList()
        }, RunCancellationToken);
    }

    /// <summary>
    /// Null when disconnected or on an error reply; port 0 asks for every GPI, and an Unknown state
    /// reads as low.
    /// </summary>
    public async Task<List<GpioState>?> GetCurrentGpiStateList()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
            return null;

        var config = await SendAndReceiveSpecificMessage<GetReaderConfigResponseMessage>(new GetReaderConfigMessage
        {
            RequestedData = RequestedDataConfigEnum.GpiPortCurrentState,
            GpiPortNum = 0
        }, RunCancellationToken);

        return config?.GpiPortCurrentState?
            .Select(s => new GpioState(s.GpiPortNum, s.GpiState == GpiStateEnum.High))
            .ToList();
    }

    /// <summary>
    /// Cancels the receive loop without awaiting it before the base disposal runs.
    /// </summary>
    public override async ValueTask DisposeAsync()
    {
        receiveCancellationTokenSource?.Cancel();
        await base.DisposeAsync();
    }
}
