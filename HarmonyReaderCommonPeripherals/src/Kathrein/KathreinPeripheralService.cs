/*
 * Drives an RFID reader over a transport using a request/response message protocol, and exposes it
 * through the RFID and NTP peripheral interfaces. Connect starts one background loop that parses
 * every incoming message, raises OnMessageReceived for it, and turns asynchronous tag reports into
 * observation events. Every command goes through SendAndReceiveSpecificMessage, which waits for
 * the first incoming message of the expected response type and gives up after a timeout. A
 * semaphore lets only one command wait at a time, and the background loop must be running before
 * any command is sent, because responses arrive only through that loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.Kathrein.Messages;
using HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;
using HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.Kathrein;

public class KathreinPeripheralService : GenericPeripheralService, IPeripheralRfidInterface, IPeripheralNtpInterface
{
    /// <summary>
    /// Response timeout in milliseconds, passed to Task.Delay in SendAndReceiveSpecificMessage.
    /// </summary>
    private const int Timeout = 5000;

    /// <summary>
    /// Receive loop started in Connect; Disconnect cancels it through the token source below and
    /// awaits it.
    /// </summary>
    private Task? backgroundReceivingTask;
    private CancellationTokenSource? backgroundReceivingCancellationTokenSource;
    /// <summary>
    /// Initial count of one, so only one command is in flight at a time and only one handler at a
    /// time is waiting for a typed response.
    /// </summary>
    private readonly SemaphoreSlim sendAndReceiveMessageSemaphore = new(1);

    public bool RfidEnabled { get; private set; }
    public RfidCapabilities RfidCapabilities { get; } = new();

    /// <summary>
    /// Raised by the background loop for every parsed message; SendAndReceiveSpecificMessage
    /// subscribes here to collect its response.
    /// </summary>
    protected event Action<KathreinMessage>? OnMessageReceived;

    public KathreinPeripheralService(ITransport transport)
        : base(transport)
    {
        Log.Information("Kathrein Peripheral Service Started");
    }

    /// <summary>
    /// Runs the base connection, starts the receive loop, then queries the device in sequence to
    /// fill RfidCapabilities and HardwareInformation. Any exception in these steps is logged, the
    /// service is disconnected, and false is returned.
    /// </summary>
    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        const decimal minimumOutputPowerInDbm = 6.0m;

        Log.Information("Connecting...");
        try
        {
            var connected = await base.Connect(cancellationToken);
            if (!connected)
            {
                return false;
            }

            // The loop must start before the first SendAndReceiveSpecificMessage call, or no
            // response would ever be delivered and each request would time out.
            backgroundReceivingCancellationTokenSource = new CancellationTokenSource();
            backgroundReceivingTask = ReceiveMessagesInBackground(backgroundReceivingCancellationTokenSource.Token);

            await SendAndReceiveSpecificMessage<KathreinResponseSetExtendedResultFlag>(
                new KathreinCommandSetExtendedResultFlag(ExtendedResultMaskEnum.MaskAll), cancellationToken);

            // The MAC address passed to HardwareInformation below is taken from this kernel
            // information response.
            var macAddressMessage = await SendAndReceiveSpecificMessage<KathreinResponseGetLinuxKernelInformation>(
                new KathreinCommandGetLinuxKernelInformation(), cancellationToken);

            var serialNumberMessage = await SendAndReceiveSpecificMessage<KathreinResponseGetDeviceSerialNumber>(
                new KathreinCommandGetDeviceSerialNumber(), cancellationToken);
            Log.Information("Device Serial Number: {DeviceSerialNumber}",
                serialNumberMessage.DeviceSerialNumber.ToString());

            var deviceModelMessage = await SendAndReceiveSpecificMessage<KathreinResponseGetDeviceTypeNumber>(
                new KathreinCommandGetDeviceTypeNumber(), cancellationToken);
            Log.Information("Received device type number: {DeviceTypeNumber}",
                deviceModelMessage.DeviceTypeNumber);

            // The port count is fixed at four here rather than read from the device; ApplySettings
            // and GetAntennaConnectionStatuses iterate over ports 1 to this count.
            RfidCapabilities.AntennaCount = 4;

            // This request and the ones after it in ApplySettings use the loop's token, so they
            // are canceled together with the background loop.
            var maximumPowerLimits = await SendAndReceiveSpecificMessage<KathreinResponseGetMaxPowerLimits>(
                new KathreinCommandGetMaxPowerLimits(1), backgroundReceivingCancellationTokenSource.Token);

            RfidCapabilities.MaximumOutputPowerInDbm = (decimal)maximumPowerLimits.MaximumPowerAtAntennaPort;
            // Only the maximum comes from the device; the minimum is the constant declared at the
            // top of this method.
            RfidCapabilities.MinimumOutputPowerInDbm = minimumOutputPowerInDbm;
            Log.Information(
                "Received power limits, Min: {MinimumOutputPowerInDbm} dBm, Max: {MaximumOutputPowerInDbm} dBm",
                RfidCapabilities.MinimumOutputPowerInDbm, RfidCapabilities.MaximumOutputPowerInDbm);

            RfidCapabilities.SupportedFrequencyRegulations = new List<FrequencyRegulationEnum>
                { FrequencyRegulationEnum.FccSection15_247_B };

            HardwareInformation.SetHardwareInformation("Kathrein",
                deviceModelMessage.DeviceTypeNumber,
                serialNumberMessage.DeviceSerialNumber.ToString(), macAddressMessage.MacAddress, null);
        }
        catch (Exception ex)
        {
            Log.Error("Error connecting to reader: {Message}", ex.Message);
            await Disconnect(cancellationToken);
            return false;
        }

        Log.Information("Connected");
        return true;
    }

    /// <summary>
    /// Pushes RFID settings to the device. InitialQ and the final port-power queries are sent even
    /// when settings or settings.Rfid is null. The token source is dereferenced here, so Connect
    /// must have run first.
    /// </summary>
    public override async Task ApplySettings(SettingsRoot settings)
    {
        Log.Information("Applying Settings..");
        await SendAndReceiveSpecificMessage<KathreinResponseSetInitialQ>(new KathreinCommandSetInitialQ(0),
            backgroundReceivingCancellationTokenSource!.Token);

        var readerSettings = settings?.Rfid;

        if (readerSettings is not null)
        {
            // Session and target are sent together, so this step is skipped if either one is null.
            if (readerSettings.Session is not null && readerSettings.Target is not null)
            {
                // An unsupported target falls back to Target.A and an unsupported session to
                // Session1, with a warning; for example Session0 is sent as Session1.
                var targetSupported = readerSettings.Target is Target.A or Target.B or Target.Ab;
                var verifiedTarget = targetSupported ? readerSettings.Target : Target.A;
                if (!targetSupported)
                {
                    Log.Warning("This reader does not support Target: {Target}, falling back {verifiedTarget}",
                        readerSettings.Target, verifiedTarget);
                }

                var sessionSupported = readerSettings.Session.Value is Session.Session1 or Session.Session2 or Session.Session3;
                var verifiedSession = sessionSupported ? readerSettings.Session : Session.Session1;
                if (!sessionSupported)
                {
                    Log.Warning("This reader does not support Session: {Session}, falling back {verifiedSession}",
                        readerSettings.Session, verifiedSession);
                }

                await SendAndReceiveSpecificMessage<KathreinResponseSetSelSessionAndTarget>(
                    new KathreinCommandSetSelSessionAndTarget(verifiedSession.Value, verifiedTarget.Value),
                    backgroundReceivingCancellationTokenSource!.Token);
            }

            //turn off all antenna's before configuring the reader
            for (var i = 0; i < RfidCapabilities.AntennaCount; i++)
            {
                await SendAndReceiveSpecificMessage<KathreinResponseSetPortPower>(
                    new KathreinCommandSetPortPower(i + 1, 0m), backgroundReceivingCancellationTokenSource!.Token);
            }

            if (readerSettings.Antennae is not null)
            {
                foreach (var settingsAntenna in readerSettings.Antennae)
                {
                    // Enabled is nullable, so both null and false skip the antenna.
                    if (settingsAntenna.Enabled != true)
                    {
                        continue;
                    }

                    // Power precedence is antenna value, then the reader-wide value, then zero;
                    // for example antenna OutputPower null with reader OutputPower 20 gives 20
                    // before validation.
                    var outputPower = settingsAntenna.OutputPower ?? readerSettings.OutputPower ?? 0.0m;
                    outputPower = ValidateOutputPower(RfidCapabilities, outputPower);

                    // Power is set on the port before the antenna is enabled. AntennaId is passed
                    // unchanged, so it is expected to use the same 1-based numbering as the loops.
                    await SendAndReceiveSpecificMessage<KathreinResponseSetPortPower>(
                        new KathreinCommandSetPortPower(settingsAntenna.AntennaId, outputPower),
                        backgroundReceivingCancellationTokenSource!.Token);

                    await SendAndReceiveSpecificMessage<KathreinResponseSetAntenna>(
                        new KathreinCommandSetAntenna(settingsAntenna.AntennaId),
                        backgroundReceivingCancellationTokenSource!.Token);
                }
            }
            else
            {
                // With no antenna list, all four ports are enabled at the reader-wide power. This
                // path also goes through ValidateOutputPower.
                for (var i = 0; i < RfidCapabilities.AntennaCount; i++)
                {
                    await SendAndReceiveSpecificMessage<KathreinResponseSetPortPower>(
                        new KathreinCommandSetPortPower(i + 1,
                            ValidateOutputPower(RfidCapabilities, readerSettings.OutputPower ?? 0.0m)),
                        backgroundReceivingCancellationTokenSource!.Token);

                    await SendAndReceiveSpecificMessage<KathreinResponseSetAntenna>(
                        new KathreinCommandSetAntenna(i + 1),
                        backgroundReceivingCancellationTokenSource!.Token);
                }
            }
        }

        // Reads each port's power back after configuration; the responses are awaited only as
        // confirmation and are not stored.
        for (var i = 0; i < RfidCapabilities.AntennaCount; i++)
        {
            await SendAndReceiveSpecificMessage<KathreinResponseGetPortPower>(
                new KathreinCommandGetPortPower(i + 1), backgroundReceivingCancellationTokenSource!.Token);
        }
    }

    /// <summary>
    /// Cancels and awaits the receive loop before the base disconnect. It is also called from
    /// Connect's catch block, where the loop may not have been started yet, hence the null checks.
    /// </summary>
    protected override async Task Disconnect(CancellationToken cancellationToken)
    {
        Log.Information("Disconnecting...");
        backgroundReceivingCancellationTokenSource?.Cancel();
        if (backgroundReceivingTask != null)
        {
            await backgroundReceivingTask;
        }

        await base.Disconnect(cancellationToken);
        Log.Information("Disconnected");
    }

    /// <summary>
    /// Serialization happens outside the try, so only transport write failures are logged and
    /// swallowed; the caller then waits until its timeout.
    /// </summary>
    private async Task SendSpecificMessage(KathreinMessage message, CancellationToken cancellationToken)
    {
        var data = message.Serialize();
        try
        {
            await Transport.WriteToTransmitChannel(data, cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Warning("Error sending data over channel: {Message}", ex.Message);
        }
    }

    /// <summary>
    /// Any parse or read failure, cancellation included, becomes null. The loop then stops only
    /// through its own cancellation check.
    /// </summary>
    private async Task<KathreinMessage?> ReceiveMessage(CancellationToken cancellationToken)
    {
        try
        {
            return await KathreinMessage.ParseFromChannel(Transport.ReceiveChannelReader, cancellationToken);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Sends one command and returns the first received message of type T. Messages of other types
    /// are ignored while waiting. Throws TimeoutException after Timeout ms and
    /// OperationCanceledException when the token fires. Both are logged and rethrown.
    /// </summary>
    private async Task<T> SendAndReceiveSpecificMessage<T>(KathreinMessage message,
        CancellationToken cancellationToken) where T : KathreinMessage
    {
        var typedMessageReturned = default(T);
        var correctMessageReceivedTask = new TaskCompletionSource<bool>();
        var semaphoreTaken = false;

        // Runs on the background loop's thread. The first matching message completes the
        // TaskCompletionSource, and its value is captured in the enclosing method's local
        // variable.
        void OnKathreinMessageOnOnMessageReceived(KathreinMessage kathreinMessage)
        {
            try
            {
                if (kathreinMessage is not T typedMessage)
                {
                    Log.Debug("Expecting {MessageTypeExpected}, but received {MessageTypeReceived}", typeof(T),
                        kathreinMessage.GetType());
                    return;
                }

                typedMessageReturned = typedMessage;

                // A second matching message before the handler is removed cannot set the result
                // again; it only logs this warning, although typedMessageReturned was already
                // replaced by the later message just above.
                if (!correctMessageReceivedTask.TrySetResult(true))
                {
                    Log.Warning("It was not possible to set the result that the correct message was received");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in message received handler");
            }
        }

        try
        {
            await sendAndReceiveMessageSemaphore.WaitAsync(cancellationToken);
            semaphoreTaken = true;

            // The delay shares the caller's token, so cancellation ends the wait just as a timeout
            // does.
            var timeOutTask = Task.Delay(Timeout, cancellationToken);

            // The handler is subscribed before the command is sent, so a fast reply cannot arrive
            // before anyone is listening.
            OnMessageReceived += OnKathreinMessageOnOnMessageReceived;

            await SendSpecificMessage(message, cancellationToken);

            // WhenAny never throws; the outcome is found by the checks below.
            await Task.WhenAny(correctMessageReceivedTask.Task, timeOutTask);

            if (timeOutTask.IsFaulted)
            {
                timeOutTask.Exception?.Flatten();
            }

            if (correctMessageReceivedTask.Task.IsFaulted)
            {
                correctMessageReceivedTask.Task.Exception?.Flatten();
            }

            // Cancellation is checked before the timeout because a canceled Task.Delay also
            // reports IsCompleted and would otherwise be reported as a timeout.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException("Receiving is canceled in receiving specific message");
            }

            // Reaching here with the delay completed means no matching response arrived within
            // Timeout ms.
            if (timeOutTask.IsCompleted)
            {
                throw new TimeoutException("Time-out in receiving specific message");
            }

            return typedMessageReturned!;
        }
        catch (OperationCanceledException)
        {
            Log.Information("Sending and receiving message canceled for {MessageType}", typeof(T));
            throw;
        }
        catch (Exception ex)
        {
            Log.Warning("Error in sending and receiving specific message {MessageType}: {Message}", typeof(T),
                ex.Message);
            throw;
        }
        finally
        {
            Log.Debug("Removing handler for specific message {MessageType}", typeof(T));
            OnMessageReceived -= OnKathreinMessageOnOnMessageReceived;
            if (semaphoreTaken)
            {
                sendAndReceiveMessageSemaphore.Release();
            }
        }
    }

    /// <summary>
    /// Reads messages until its token is canceled. Every parsed message is sent to
    /// OnMessageReceived, and raw EPC reports are also raised as observations.
    /// </summary>
    private async Task ReceiveMessagesInBackground(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var message = await ReceiveMessage(cancellationToken);
                if (message == null)
                {
                    Log.Warning("Received incorrect message from reader");
                }

                OnMessageReceived?.Invoke(message!);

                // Each tag report becomes its own single-element observation list, carrying EPC
                // with PC word, RSSI, antenna port, frequency and the reader's timestamp.
                if (message is KathreinResponseAsyncGetEpcsRaw messageData)
                {
                    OnObservations?.Invoke(new List<ReadPointObservation>
                    {
                        new()
                        {
                            Epc = new Epc(messageData.Epc, new PcWord(messageData.PcWord)),
                            Rssi = messageData.RssiDbm,
                            Antenna = messageData.AntennaPort,
                            Frequency = messageData.Frequency,
                            Timestamp = messageData.Timestamp,
                        }
                    });
                }
            }
        }
        catch (OperationCanceledException)
        {
            Log.Information("Receiving messages is canceled");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error occurred while receiving a message from the reader");
        }
    }

    /// <summary>
    /// Does nothing unless connected. Starts asynchronous inventory; tag data then arrives through
    /// the background loop rather than through this call. Failures are logged, not thrown.
    /// </summary>
    public async Task RfidStartReading()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        Log.Information("Starting RFID reading...");
        try
        {
            // Timestamp is taken before the command is sent, so it marks the request rather than
            // the device's reply.
            var timestamp = DateTime.UtcNow;

            var asyncStartGetRawData
                    = await SendAndReceiveSpecificMessage<KathreinResponseStartAsyncEpCsRaw>(
                        new KathreinCommandAsyncGetEpcsRaw(), backgroundReceivingCancellationTokenSource!.Token)
                ;

            if (asyncStartGetRawData is not null)
            {
                RfidEnabled = true;
                OnRfidEnabledChanged?.Invoke(timestamp, new RfidEnabledParameters { Enabled = true });
            }
        }
        catch (Exception ex)
        {
            Log.Warning("Unable to start RFID reading, {Message}", ex.Message);
        }
    }

    /// <summary>
    /// Does nothing unless connected. It stops asynchronous inventory and clears RfidEnabled only
    /// after the stop response arrives; failures are logged and RfidEnabled keeps its old value.
    /// </summary>
    public async Task RfidStopReading()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        Log.Information("Stopping RFID reading...");
        try
        {
            var stopCommandResult
                = await SendAndReceiveSpecificMessage<KathreinResponseStopCommand>(
                    new KathreinCommandAsyncStopCommand(), backgroundReceivingCancellationTokenSource!.Token);

            if (stopCommandResult is not null)
            {
                RfidEnabled = false;
                OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters { Enabled = false });
            }
        }
        catch (Exception ex)
        {
            Log.Warning("Unable to stop RFID reading, {Message}", ex.Message);
        }
    }

    /// <summary>
    /// Tag access operations are not available through this service; any call throws.
    /// </summary>
    public Task RfidAccess(string? triggerId, RfidAccessParameters rfidAccessParameters)
    {
        throw new NotSupportedException();
    }

    public event Action<DateTime, RfidEnabledParameters>? OnRfidEnabledChanged;

    /// <summary>
    /// The empty accessors discard every subscription, so handlers added to this event and the two
    /// below are never called.
    /// </summary>
    public event Action<DateTime, string, RfidAccessResultParameters> OnRfidAccessResult
    {
        add { }
        remove { }
    }

    public event Action<DateTime, RfidStartReadingResultParameters> OnCannotStartReadingBecauseCharging
    {
        add { }
        remove { }
    }

    public event Action<AntennaConnectionStatus>? OnAntennaConnectionStatusChange
    {
        add { }
        remove { }
    }

    /// <summary>
    /// Returns one status per port from 1 to AntennaCount, taken from the reader's antenna bitmask.
    /// It returns an empty list when not connected.
    /// </summary>
    public async Task<List<AntennaConnectionStatus>> GetAntennaConnectionStatuses()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return new List<AntennaConnectionStatus> ();
        }

        var resultStatuses = new List<AntennaConnectionStatus>();

        var kathreinResponseAntennaList
            = await SendAndReceiveSpecificMessage<KathreinResponseGetAntennaList>(
                new KathreinCommandGetAntennaList(), backgroundReceivingCancellationTokenSource!.Token);

        for (var id = 1; id < RfidCapabilities.AntennaCount + 1; id++)
        {
            // Bit id-1 of the mask is port id; for example mask 0b0101 marks ports 1 and 3
            // connected and ports 2 and 4 not.
            var connected = ((kathreinResponseAntennaList.AntennaMask >> (id - 1)) & 1) == 1;
            var status = new AntennaConnectionStatus { Connected = connected, Id = id };
            resultStatuses.Add(status);
        }

        return resultStatuses;
    }

    public event Action<List<ReadPointObservation>>? OnObservations;
    public event Action<List<string>, bool?>? OnNtpInformationChanged;

    /// <summary>
    /// Reads the reader's NTP server and, if it is empty, writes NtpServer and reads it back once.
    /// It then raises OnNtpInformationChanged with the servers found, an empty list if none, and
    /// null for the synchronisation state.
    /// </summary>
    public async Task NtpSynchronisedCheck()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        var networkInformation = await SendAndReceiveSpecificMessage<KathreinResponseGetNetworkInformation>(
            new KathreinCommandGetNetworkInformation(), backgroundReceivingCancellationTokenSource!.Token);

        var ntpServers = new List<string>();

        if (networkInformation.NtpServer != "")
        {
            ntpServers.Add(networkInformation.NtpServer);
        }
        else
        {
            // NtpServer is not declared in this class, so its value comes from elsewhere in the
            // hierarchy.
            Log.Warning("No NTP server set, setting it to {NtpServer}", NtpServer);
            await SendAndReceiveSpecificMessage<KathreinResponseSetNetworkInformation>(
                new KathreinCommandSetNetworkInformation(NtpServer), backgroundReceivingCancellationTokenSource!.Token);

            networkInformation = await SendAndReceiveSpecificMessage<KathreinResponseGetNetworkInformation>(
                new KathreinCommandGetNetworkInformation(), backgroundReceivingCancellationTokenSource!.Token);

            if (networkInformation.NtpServer != "")
            {
                ntpServers.Add(networkInformation.NtpServer);
            }
        }

        // The second argument is always null here, so subscribers receive no synchronisation
        // status from this reader.
        OnNtpInformationChanged?.Invoke(ntpServers, null);
    }
}
