/*
 * Drives a reader module over a TCP transport through request–reply exchanges and unsolicited
 * notifications. Connect starts the background receiver before any request, because replies reach
 * a waiting request only when that loop raises OnMessageReceived. Every outgoing write takes the
 * same one-slot semaphore. A request subscribes a temporary handler for its reply type, and the
 * loop then passes inventory and input notifications on to the public events. The
 * restartInventoryStream flag is shared between RfidStartReading, RfidStopReading, Disconnect and
 * the receiver. The public methods read backgroundReceivingCancellationTokenSource, so they need a
 * completed Connect, and Disconnect cancels that token for the loop and for any pending request.
 */
using AsyncAwaitBestPractices;
using HarmonyCommon.Constants;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Notifications;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using HarmonyReaderCommon.Transport;
using Serilog;
using GpioState = HarmonyCommon.Models.Readers.GpioState;
using SoltaLinGpioState = HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.GpioState;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin;

/// <summary>
/// Base of the readers built on the SoltaLin module, spoken to in its binary protocol over TCP. A
/// background receiver reads every frame; requests wait for the reply of their type, and inventory
/// and input notifications are raised as events. GPIO pins 1 to GpiCount are the inputs and the
/// next GpoCount pins the outputs, so output port n is pin GpiCount + n.
/// </summary>
public abstract class GenericSoltaLinPeripheralService : GenericPeripheralService, IPeripheralRfidInterface,
    IPeripheralGpioInterface, IPeripheralSoundInterface
{
    private static readonly ILogger Log = Serilog.Log.ForContext<GenericSoltaLinPeripheralService>();

    /// <summary>
    /// Milliseconds each request waits for its typed reply. After this, a TimeoutException goes to
    /// the caller, for example Connect, which then disconnects.
    /// </summary>
    private const int Timeout = 5000;

    /// <summary>
    /// The receive loop started by Connect. Disconnect awaits it after cancelling, so the transport
    /// is closed only once the loop has stopped reading.
    /// </summary>
    private Task? backgroundReceivingTask;
    /// <summary>
    /// Its token is passed both to the receive loop and to every request. Cancelling it in
    /// Disconnect therefore also ends any request still waiting for a reply.
    /// </summary>
    private CancellationTokenSource? backgroundReceivingCancellationTokenSource;
    /// <summary>
    /// One slot, held from the write until the reply arrives or times out. Only one request is
    /// outstanding at a time, so a reply of type T can only complete the request that is waiting
    /// for it. Fire-and-forget sends queue behind it too.
    /// </summary>
    private readonly SemaphoreSlim sendAndReceiveMessageSemaphore = new(1);

    /// <summary>
    /// The module ends a stream by itself now and then; while this is set the stream is started
    /// again when it reports that it stopped.
    /// </summary>
    private volatile bool restartInventoryStream;

    /// <summary>
    /// Raised by the receive loop for every parsed message before the notification switch.
    /// SendAndReceiveSpecificMessage attaches a handler only for the duration of one request.
    /// </summary>
    protected event Action<SoltaLinMessage>? OnMessageReceived;

    protected GenericSoltaLinPeripheralService(ITransport transport) : base(transport)
    {
        // The cast throws InvalidCastException for any transport whose parameters are not Ethernet
        // TCP ones.
        Address = ((EthernetTcpTransportParameters)transport.TransportParameters).Address;
    }

    protected string Address { get; }

    protected string? MacAddress { get; set; }

    protected HttpClient? HttpClient { get; set; }

    public GpioCapabilities GpioCapabilities { get; } = new();

    public RfidCapabilities RfidCapabilities { get; } = new();

    public bool RfidEnabled { get; private set; }

    public event Action<DateTime, RfidEnabledParameters>? OnRfidEnabledChanged;
    public event Action<List<ReadPointObservation>>? OnObservations;
    public event Action<DateTime, string, RfidAccessResultParameters>? OnRfidAccessResult;
    public event Action<List<GpioState>>? OnGpiChange;

    /// <summary>
    /// Handlers are accepted and dropped, so this class never raises this event.
    /// </summary>
    public event Action<AntennaConnectionStatus>? OnAntennaConnectionStatusChange
    {
        add { }
        remove { }
    }

    /// <summary>
    /// Handlers are accepted and dropped, so this class never raises this event.
    /// </summary>
    public event Action<DateTime, RfidStartReadingResultParameters>? OnCannotStartReadingBecauseCharging
    {
        add { }
        remove { }
    }

    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        Log.Information("Connecting...");
        try
        {
            // Stops before the receiver exists when the base connect reports failure.
            if (!await base.Connect(cancellationToken))
                return false;

            // The receiver must run before the ping, or no reply would ever be delivered and the
            // ping would time out.
            backgroundReceivingCancellationTokenSource = new CancellationTokenSource();
            backgroundReceivingTask = ReceiveMessagesInBackground(backgroundReceivingCancellationTokenSource.Token);

            var ping = await SendAndReceiveSpecificMessage<SoltaLinResponsePing>(new SoltaLinCommandPing(),
                cancellationToken);
            if (!ping.IsOk)
                throw new SoltaLinException($"Ping answered with status {ping.Status}");

            var capabilities = await SendAndReceiveSpecificMessage<SoltaLinResponseGetDeviceCapabilities>(
                new SoltaLinCommandGetDeviceCapabilities(), cancellationToken);
            // These capability values feed ApplySettings: the maximum power becomes the reference
            // for the attenuation, and AntennaCount is the default antenna range.
            RfidCapabilities.AntennaCount = capabilities.MaximumAntennas;
            RfidCapabilities.MaximumOutputPowerInDbm = capabilities.MaximumTxLevelInDbm;
            RfidCapabilities.MinimumOutputPowerInDbm = capabilities.MinimumTxLevelInDbm;
            // Any plan goes through the custom hop table; these are the plans the readers are sold for.
            RfidCapabilities.SupportedFrequencyRegulations = new List<FrequencyRegulationEnum>
                { FrequencyRegulationEnum.Etsi302208_865, FrequencyRegulationEnum.India_865_3Channels_SoltaLin };

            var readerInformation = await SendAndReceiveSpecificMessage<SoltaLinResponseGetReaderInformation>(
                new SoltaLinCommandGetReaderInformation(), cancellationToken);

            var gpioConfigurations = new List<GpioConfiguration>();
            // GPI pins come first, then GPO pins. With GpiCount 2 and GpoCount 2, pins 1 and 2
            // become inputs that notify on both edges, and pins 3 and 4 become outputs with no
            // action.
            for (var pin = 1; pin <= GpioCapabilities.GpiCount + GpioCapabilities.GpoCount; pin++)
            {
                var input = pin <= GpioCapabilities.GpiCount;
                gpioConfigurations.Add(new GpioConfiguration
                {
                    Pin = (byte)pin,
                    Enabled = true,
                    Type = input ? GpioType.Input : GpioType.Output,
                    Edge = GpiEdge.BothEdges,
                    Action = input ? GpiAction.Notify : GpiAction.Nop,
                });
            }

            var gpio = await SendAndReceiveSpecificMessage<SoltaLinResponseGpioConfiguration>(
                new SoltaLinCommandConfigureGpio { GpioConfigurations = gpioConfigurations }, cancellationToken);
            if (gpio.Status != 0)
                throw new SoltaLinException($"GPIO configuration answered with status {gpio.Status}");

            // MacAddress is whatever has been assigned to the property by now, and may be null.
            HardwareInformation.SetHardwareInformation("SoltaLin", readerInformation.Name, readerInformation.Serial,
                MacAddress, null);
        }
        catch (Exception ex)
        {
            // Every failure, including a reply timeout or a bad status, goes through Disconnect.
            // This stops the receiver again, so a later Connect starts from a clean state.
            Log.Error("Error connecting to reader: {Message}", ex.Message);
            await Disconnect(cancellationToken);
            return false;
        }

        Log.Information("Connected");
        return true;
    }

    protected override async Task Disconnect(CancellationToken cancellationToken)
    {
        Log.Information("Disconnecting...");
        // Cleared first so that a stream-stopped notification arriving during shutdown does not
        // queue a restart.
        restartInventoryStream = false;
        RfidEnabled = false;
        // The loop catches all of its exceptions, so awaiting it here does not throw.
        backgroundReceivingCancellationTokenSource?.Cancel();
        if (backgroundReceivingTask != null)
            await backgroundReceivingTask;

        await base.Disconnect(cancellationToken);
        Log.Information("Disconnected");
    }

    /// <summary>
    /// Loads power, Q and rounds (0: automatic), session, target and antennas, then the hop table
    /// of the regulation (its active frequencies, else all its channels), then inventory-plus-read
    /// for TID or User memory (on or off; the module's reply is not awaited).
    /// </summary>
    public override async Task ApplySettings(SettingsRoot settings)
    {
        var readerSettings = settings?.Rfid;
        // Settings stored while not connected are applied on the next connect.
        if (readerSettings == null || ConnectionState != ConnectionStateEnum.Connected)
            return;

        Log.Information("Applying settings...");
        // Safe to dereference only because the connected check above implies that Connect created
        // the source.
        var cancellationToken = backgroundReceivingCancellationTokenSource!.Token;
        var maximumOutputPower = RfidCapabilities.MaximumOutputPowerInDbm!.Value;
        // When no power is configured the maximum is used, which gives an attenuation of 0. With a
        // maximum of 30 and a setting of 27 the module gets 3; the int cast drops any fraction.
        var outputPower = ValidateOutputPower(RfidCapabilities, readerSettings.OutputPower ?? maximumOutputPower);

        // Q and rounds are sent as 0, so the module picks them itself. Target is cast by numeric
        // value, so A, B and Ab must keep the same numbers in both enums. Any other target sends
        // null.
        var setup = await SendAndReceiveSpecificMessage<SoltaLinResponseLoadReadSetup>(
            new SoltaLinCommandLoadReadSetup
            {
                ReadWrite = ReadWriteEnum.Write,
                OutputPowerAdjusted = (int)(maximumOutputPower - outputPower),
                InventoryQ = 0,
                InventoryRounds = 0,
                Session = (byte?)readerSettings.Session,
                Target = readerSettings.Target is Target.A or Target.B or Target.Ab
                    ? (TargetEnum)readerSettings.Target.Value
                    : null,
                Antennas = readerSettings.Antennae?.Where(a => a.Enabled == true).Select(a => a.AntennaId).ToList()
                           ?? Enumerable.Range(1, RfidCapabilities.AntennaCount).ToList(),
            }, cancellationToken);
        // This throws out of ApplySettings; nothing here catches it.
        if (setup.Status != 0)
            throw new SoltaLinException($"Setup answered with status {setup.Status}");

        var regulationAndFrequencies = readerSettings.RegulationAndFrequencies;
        var regulation = regulationAndFrequencies?.FrequencyRegulation;
        // Active frequencies win over the regulation's full channel list. Both a regulation and
        // frequencies are needed, so active frequencies without a regulation skip the hop table.
        var frequencies = regulationAndFrequencies?.ActiveFrequencies ?? RfidRegulatory.FrequencyRegulations
            .Find(r => r.FrequencyRegulation == regulation)?.ChannelsInMhz;
        if (regulation != null && frequencies != null)
        {
            var hopTable = await SendAndReceiveSpecificMessage<SoltaLinResponseSetCustomHopTableExtended>(
                new SoltaLinCommandSetCustomHopTableExtended
                {
                    FrequenciesInKHz = frequencies.Select(f => (int)(f * 1000)).ToList(),
                    // -100 dBm switches listen-before-talk off.
                    LbtThreshold = unchecked((uint)-100),
                }, cancellationToken);
            // An unaccepted hop table aborts before inventory-plus-read is configured.
            if (hopTable.Status != 0)
                throw new SoltaLinException($"Hop table for {regulation} answered with status {hopTable.Status}");
        }

        // TID wins when both TID and User memory are set. When neither is set, inventory-plus-read
        // is switched off and every other field is sent as null.
        var includeMemory = readerSettings.IncludeTidMemory ?? readerSettings.IncludeUserMemory;
        // The receiver parses inventory entries with the same TID and User settings. It expects
        // data after each EPC exactly when one of them is set, so module and parser agree only
        // once this command has gone through.
        await SendSpecificMessage(new SoltaLinCommandConfigureInventoryPlusRead
        {
            Enabled = includeMemory != null,
            Type = includeMemory != null ? InventoryPlusReadTypeEnum.EpcPlusRelatedData : null,
            MemoryBank = includeMemory == null ? null
                : readerSettings.IncludeTidMemory != null ? InventoryPlusReadMemoryBankEnum.Tid
                : InventoryPlusReadMemoryBankEnum.UserMemory,
            WordPointer = includeMemory?.WordPointer,
            WordCount = (byte?)includeMemory?.WordCount,
        }, cancellationToken);
    }

    public async Task RfidStartReading()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
            return;

        Log.Information("Starting RFID reading...");
        try
        {
            // Taken before the request, so the enabled event carries the moment the start was
            // requested.
            var timestamp = DateTime.UtcNow;
            // Set before sending so that a stop reported right after the start is already
            // restarted by the receiver. It is cleared again if starting fails.
            restartInventoryStream = true;
            var inventoryStream = await SendAndReceiveSpecificMessage<SoltaLinResponseInventoryStream>(
                new SoltaLinCommandInventoryStream { Start = true }, backgroundReceivingCancellationTokenSource!.Token);
            if (inventoryStream.Status != 0)
                throw new SoltaLinException($"Inventory stream answered with status {inventoryStream.Status}");
            RfidEnabled = true;
            OnRfidEnabledChanged?.Invoke(timestamp, new RfidEnabledParameters { Enabled = true });
        }
        catch (Exception ex)
        {
            restartInventoryStream = false;
            // Failures are logged and not rethrown; RfidEnabled stays false.
            Log.Warning("Unable to start RFID reading, {Message}", ex.Message);
        }
    }

    public async Task RfidStopReading()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
            return;

        Log.Information("Stopping RFID reading...");
        try
        {
            // Cleared before the stop is queued. A restart that the receiver queued earlier checks
            // the flag only once it holds the semaphore, so it is dropped instead of undoing this
            // stop.
            restartInventoryStream = false;
            // The reply's status is not checked; any reply of this type counts as stopped.
            await SendAndReceiveSpecificMessage<SoltaLinResponseStopAllContinuousCommands>(
                new SoltaLinCommandStopAllContinuousCommands(), backgroundReceivingCancellationTokenSource!.Token);
            RfidEnabled = false;
            OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters { Enabled = false });
        }
        catch (Exception ex)
        {
            Log.Warning("Unable to stop RFID reading, {Message}", ex.Message);
        }
    }

    /// <summary>
    /// Writes the custom write (the manager turns EPC and password writes into one) to the target
    /// EPC's tag, or to any tag without one. The module has no read or kill here.
    /// </summary>
    public async Task RfidAccess(string triggerId, RfidAccessParameters rfidAccessParameters)
    {
        var customWrite = rfidAccessParameters.Write?.Custom;
        // Only a custom write is handled; every other access returns after a warning without
        // raising a result event.
        if (customWrite == null)
        {
            Log.Warning("Only writes are supported as RFID access");
            return;
        }

        var targetEpc = rfidAccessParameters.TargetEpc;
        var write = await SendAndReceiveSpecificMessage<SoltaLinResponseWrite>(new SoltaLinCommandWrite
        {
            MemoryBank = customWrite.MemoryBank,
            WordAddress = customWrite.WordPointer,
            DataToWrite = Convert.FromHexString(customWrite.Data).ToList(),
            AccessPassword = string.IsNullOrEmpty(rfidAccessParameters.AccessPassword)
                ? null
                : Convert.FromHexString(rfidAccessParameters.AccessPassword).ToList(),
            SingulationBlock = targetEpc?.Hexadecimal == null
                ? null
                : new SoltaLinSingulationBlock
                    { Bank = MemoryBank.Epc, Address = 32, Mask = Convert.FromHexString(targetEpc.Hexadecimal).ToList() },
        }, backgroundReceivingCancellationTokenSource!.Token);

        // Raised after every reply without a status check; the outcome travels in Result.
        OnRfidAccessResult?.Invoke(DateTime.UtcNow, triggerId, new RfidAccessResultParameters
        {
            AccessedEpc = targetEpc,
            Operation = RfidAccessOperationType.Write,
            Result = write.Result,
        });
    }

    public async Task GpoChange(List<GpioState> gpo)
    {
        var setGpio = await SendAndReceiveSpecificMessage<SoltaLinResponseSetGpio>(new SoltaLinCommandSetGpio
        {
            GpioStates = gpo.Select(g => new SoltaLinGpioState
                { Pin = (byte)(GpioCapabilities.GpiCount + g.PortNumber), State = g.Level }).ToList(),
        }, backgroundReceivingCancellationTokenSource!.Token);
        // Unlike start and stop, a rejected change throws to the caller.
        if (setGpio.Status != 0)
            throw new SoltaLinException($"Setting GPO answered with status {setGpio.Status}");
    }

    public async Task<List<GpioState>> GetCurrentGpiStateList()
    {
        var getGpio = await SendAndReceiveSpecificMessage<SoltaLinResponseGetGpio>(new SoltaLinCommandGetGpio
        {
            Pins = Enumerable.Range(1, GpioCapabilities.GpiCount).Select(p => (byte)p).ToList(),
        }, backgroundReceivingCancellationTokenSource!.Token);
        // The reply leaves GpioStates null exactly when its status is nonzero.
        if (getGpio.GpioStates == null)
            throw new SoltaLinException($"Reading GPI answered with status {getGpio.Status}");

        // Pins arrive already converted to 1-based by the reply class.
        return getGpio.GpioStates.Select(s => new GpioState(s.Pin, s.State)).ToList();
    }

    /// <summary>
    /// Beeps; the module's reply is not awaited.
    /// </summary>
    public Task SoundPlay(SoundParameters soundParameters)
    {
        // Defaults of 1000 Hz, 100 ms and 50 fill any value left unset.
        return SendSpecificMessage(new SoltaLinCommandBeep
        {
            FrequencyInHz = soundParameters.FrequencyInHz ?? 1000,
            DurationInMs = soundParameters.DurationInMs ?? 100,
            DutyCycle = soundParameters.DutyCycle ?? 50,
        }, backgroundReceivingCancellationTokenSource!.Token);
    }

    /// <summary>
    /// Sends without waiting for a reply, after any request in progress, and only if the condition
    /// (when given) still holds then.
    /// </summary>
    private async Task SendSpecificMessage(SoltaLinMessage message, CancellationToken cancellationToken,
        Func<bool>? condition = null)
    {
        // Serialized before waiting, so waiting for the slot is the only delay once it is free.
        var data = message.Serialize();
        await sendAndReceiveMessageSemaphore.WaitAsync(cancellationToken);
        try
        {
            // With no condition, null != false is true and the message is sent. With a condition,
            // it is evaluated only once the slot is held.
            if (condition?.Invoke() != false)
                await Transport!.WriteToTransmitChannel(data, cancellationToken);
        }
        finally
        {
            sendAndReceiveMessageSemaphore.Release();
        }
    }

    /// <summary>
    /// Sends a command and returns the first message of type T received within the timeout; one
    /// request at a time.
    /// </summary>
    protected async Task<T> SendAndReceiveSpecificMessage<T>(SoltaLinMessage message,
        CancellationToken cancellationToken) where T : SoltaLinMessage
    {
        var data = message.Serialize();
        // Continuations run asynchronously, so the awaiting request does not resume on the
        // receiver's thread inside TrySetResult, and the loop keeps reading.
        var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        void OnSoltaLinMessageReceived(SoltaLinMessage soltaLinMessage)
        {
            // Only the first message of type T counts; TrySetResult ignores later ones.
            if (soltaLinMessage is T typedMessage)
                received.TrySetResult(typedMessage);
        }

        await sendAndReceiveMessageSemaphore.WaitAsync(cancellationToken);
        // Attached after taking the slot and before writing, so a fast reply cannot arrive before
        // the handler exists.
        OnMessageReceived += OnSoltaLinMessageReceived;
        try
        {
            await Transport!.WriteToTransmitChannel(data, cancellationToken);
            // Throws TimeoutException after Timeout ms, or OperationCanceledException when the
            // token is cancelled.
            return await received.Task.WaitAsync(TimeSpan.FromMilliseconds(Timeout), cancellationToken);
        }
        catch (TimeoutException)
        {
            Log.Warning("No {MessageType} received in time", typeof(T).Name);
            throw;
        }
        finally
        {
            // Detached before releasing the slot, so the next request never sees this handler.
            OnMessageReceived -= OnSoltaLinMessageReceived;
            sendAndReceiveMessageSemaphore.Release();
        }
    }

    private async Task ReceiveMessagesInBackground(CancellationToken cancellationToken)
    {
        // Started from Connect, which must not wait for the loop.
        await Task.Yield();
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // Settings?.Rfid is read again for each frame, so changed TID or User settings
                // apply from the next inventory notification on.
                var message = await SoltaLinMessage.ParseFromChannel(Transport!.ReceiveChannelReader,
                    Settings?.Rfid, cancellationToken);
                // Null means a frame that could not be read; the loop simply waits for the next
                // one.
                if (message == null)
                    continue;

                // Waiting requests see every message first, notifications included.
                OnMessageReceived?.Invoke(message);

                switch (message)
                {
                    case SoltaLinNotificationInventory inventory:
                        // Empty observation lists are not passed on.
                        if (inventory.Observations.Count > 0)
                            OnObservations?.Invoke(inventory.Observations);
                        // Not awaited here: the receiver must go on reading. The flag is checked again
                        // in turn with the other requests, so a stop sent meanwhile is not undone.
                        if (inventory.Stopped && restartInventoryStream)
                            SendSpecificMessage(new SoltaLinCommandInventoryStream { Start = true }, cancellationToken,
                                    () => restartInventoryStream)
                                .SafeFireAndForget(ex =>
                                    Log.Warning("Unable to restart the inventory stream, {Message}", ex.Message));
                        break;
                    // Only pin changes on input pins are forwarded. A null pin makes the lifted
                    // comparison false, so such a change is not forwarded. A rising edge gives
                    // level true; any other direction gives false.
                    case SoltaLinNotificationIoChange { Source: GpioSource.Pin } ioChange
                        when ioChange.Pin <= GpioCapabilities.GpiCount:
                        OnGpiChange?.Invoke(new List<GpioState>
                            { new(ioChange.Pin!.Value, ioChange.Direction == GpiDirection.FromLowToHigh) });
                        break;
                    case SoltaLinNotification notification:
                        // Other notifications are only logged. Messages that are not notifications
                        // match no case and leave the switch silently.
                        Log.Debug("Ignoring {Notification}", notification.GetType().Name);
                        break;
                }
            }
        }
        catch (OperationCanceledException)
        {
            Log.Information("Receiving messages is canceled");
        }
        catch (Exception ex)
        {
            // After such an error the loop has ended, so nothing raises OnMessageReceived any
            // more, and later requests end in TimeoutException.
            Log.Error(ex, "Error occurred while receiving a message from the reader");
        }
    }

    public override async ValueTask DisposeAsync()
    {
        // The client is disposed here before the base cleanup; it may be null if none was
        // assigned.
        HttpClient?.Dispose();
        await base.DisposeAsync();
    }
}
