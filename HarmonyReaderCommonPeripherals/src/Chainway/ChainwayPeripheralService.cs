/*
 * Drives a Chainway UHF reader through the transport with framed binary commands and answers.
 * Connect opens the base connection, starts a background loop that parses every incoming frame,
 * and then stops any running inventory to check the link. Each command goes through
 * SendAndReceiveSpecificAnswer, which holds a semaphore, subscribes to the private
 * OnAnswerReceived event and waits for the first answer of the expected type. The loop raises that
 * event for every answer and also turns each tag answer into an observation. ApplySettings sets
 * transmit power and the Gen2 session, target and Q, and only while connected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.Chainway.Messages.Answer;
using HarmonyReaderCommon.Peripherals.Chainway.Messages.Command;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.Chainway;

/// <summary>
/// Chainway UHF reader over TCP: transmit power, Gen2 session/target/Q and the continuous inventory.
/// The reader gives no capabilities, so the power range is fixed.
/// </summary>
public class ChainwayPeripheralService : GenericPeripheralService, IPeripheralRfidInterface
{
    /// <summary>
    /// Milliseconds SendAndReceiveSpecificAnswer waits for an answer; after that WaitAsync throws a
    /// TimeoutException to the caller.
    /// </summary>
    private const int Timeout = 5000;

    /// <summary>
    /// Created by each Connect and ended by Disconnect, which cancels the token source and awaits
    /// this task.
    /// </summary>
    private Task? backgroundReceivingTask;
    private CancellationTokenSource? backgroundReceivingCancellationTokenSource;
    /// <summary>
    /// Lets one command wait at a time; answers are matched only by type, so a second waiting
    /// command of the same type could otherwise take the first one's answer.
    /// </summary>
    private readonly SemaphoreSlim sendAndReceiveMessageSemaphore = new(1);

    public bool RfidEnabled { get; private set; }

    /// <summary>
    /// These bounds are handed to ValidateOutputPower in ApplySettings.
    /// </summary>
    public RfidCapabilities RfidCapabilities { get; } = new()
    {
        MinimumOutputPowerInDbm = 5m,
        MaximumOutputPowerInDbm = 30m
    };

    /// <summary>
    /// Raised by the receive loop with every parsed answer, tag answers included; only
    /// SendAndReceiveSpecificAnswer subscribes, for the span of one command.
    /// </summary>
    private event Action<ChainwayAnswerMessage>? OnAnswerReceived;

    public event Action<DateTime, RfidEnabledParameters>? OnRfidEnabledChanged;
    public event Action<List<ReadPointObservation>>? OnObservations;

    /// <summary>
    /// Access, charging and antenna-change events never happen on this reader.
    /// </summary>
    public event Action<DateTime, string, RfidAccessResultParameters> OnRfidAccessResult
    {
        // The handler is dropped, so subscribing has no effect.
        add { }
        remove { }
    }

    public event Action<DateTime, RfidStartReadingResultParameters> OnCannotStartReadingBecauseCharging
    {
        add { }
        remove { }
    }

    public event Action<AntennaConnectionStatus> OnAntennaConnectionStatusChange
    {
        add { }
        remove { }
    }

    public ChainwayPeripheralService(ITransport transport) : base(transport)
    {
        Log.Information("Chainway Peripheral Service Started");
    }

    /// <summary>
    /// A failure at any step, including a missing stop answer within Timeout, ends in Disconnect
    /// and a false result.
    /// </summary>
    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        Log.Information("Connecting...");
        try
        {
            if (!await base.Connect(cancellationToken))
            {
                return false;
            }

            // The loop has to run before the first command, since answers reach the waiting
            // command only through it.
            backgroundReceivingCancellationTokenSource = new CancellationTokenSource();
            backgroundReceivingTask = ReceiveAnswersInBackground(backgroundReceivingCancellationTokenSource.Token);

            // An inventory left running from before is stopped; the answer also shows the reader
            // speaks the protocol.
            await SendAndReceiveSpecificAnswer<ChainwayStopContinuousTagInventoryAnswerMessage>(
                new ChainwayStopContinuousTagInventoryCommandMessage(), cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Error("Error connecting to reader: {Message}", ex.Message);
            // Also cancels and awaits the receive loop started above, if it got that far.
            await Disconnect(cancellationToken);
            return false;
        }

        Log.Information("Connected");
        return true;
    }

    protected override async Task Disconnect(CancellationToken cancellationToken)
    {
        Log.Information("Disconnecting...");
        // The loop catches its own exceptions, so awaiting it here does not throw; it has ended
        // before base.Disconnect runs.
        backgroundReceivingCancellationTokenSource?.Cancel();
        if (backgroundReceivingTask != null)
        {
            await backgroundReceivingTask;
        }

        await base.Disconnect(cancellationToken);
        Log.Information("Disconnected");
    }

    public override async Task ApplySettings(SettingsRoot settings)
    {
        // Settings that come before the connection is made are applied once it is, as the
        // manager applies the settings on every connect.
        var readerSettings = settings?.Rfid;
        if (readerSettings is null || ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        Log.Information("Applying Settings..");
        if (readerSettings.OutputPower is { } requestedOutputPower)
        {
            var outputPower = ValidateOutputPower(RfidCapabilities, requestedOutputPower);
            // No catch here: a missing answer throws a TimeoutException out of ApplySettings,
            // while a refusal is only logged.
            var powerAnswer = await SendAndReceiveSpecificAnswer<ChainwaySetTransmitPowerAnswerMessage>(
                new ChainwaySetTransmitPowerCommandMessage(outputPower), RunCancellationToken);
            if (!powerAnswer.Success)
            {
                Log.Warning("The reader refused the transmit power of {OutputPower} dBm", outputPower);
            }
        }

        // Only A, B and Ab are kept; any other value, or null, becomes A, and the warning below
        // fires only when a value was set and then replaced.
        var target = readerSettings.Target is Target.A or Target.B or Target.Ab ? readerSettings.Target.Value : Target.A;
        if (readerSettings.Target is not null && target != readerSettings.Target)
        {
            Log.Warning("This reader does not support Target: {Target}, falling back {VerifiedTarget}",
                readerSettings.Target, target);
        }

        // Q is chosen so that 2^Q slots cover the expected tag population, e.g. 30 tags give Q 5.
        var q = (byte)Math.Clamp(Math.Ceiling(Math.Log2(Math.Max(readerSettings.TagPopulationEstimate ?? 30, 1))), 0, 15);
        // Session defaults to Session1. More Q values: an estimate of 1000 gives ceil(9.97) = 10;
        // zero or a negative estimate is raised to 1, giving Q 0; above 32768 the result is capped
        // at 15.
        var gen2Answer = await SendAndReceiveSpecificAnswer<ChainwaySetGen2ParametersAnswerMessage>(
            new ChainwaySetGen2ParametersCommandMessage(readerSettings.Session ?? Session.Session1, target, q),
            RunCancellationToken);
        if (!gen2Answer.Success)
        {
            Log.Warning("The reader refused the Gen2 parameters session {Session}, target {Target}, Q {Q}",
                readerSettings.Session, target, q);
        }
    }

    public async Task RfidStartReading()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        Log.Information("Starting RFID reading...");
        // The start has no answer of its own: the tags are its answers.
        await Transport!.WriteToTransmitChannel(new ChainwayStartContinuousTagInventoryCommandMessage().Serialize(),
            RunCancellationToken);
        // Set as soon as the write returns, without any confirmation from the reader.
        RfidEnabled = true;
        OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters { Enabled = true });
    }

    public async Task RfidStopReading()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        Log.Information("Stopping RFID reading...");
        try
        {
            // The stop is confirmed by its 0x8D answer; a refusal returns with RfidEnabled left
            // true and no event raised.
            var stopAnswer = await SendAndReceiveSpecificAnswer<ChainwayStopContinuousTagInventoryAnswerMessage>(
                new ChainwayStopContinuousTagInventoryCommandMessage(), RunCancellationToken);
            if (!stopAnswer.Success)
            {
                Log.Warning("The reader refused to stop reading");
                return;
            }

            RfidEnabled = false;
            OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters { Enabled = false });
        }
        catch (Exception ex)
        {
            // Timeouts and transport errors are logged, not thrown, and RfidEnabled keeps its
            // value.
            Log.Warning("Unable to stop RFID reading, {Message}", ex.Message);
        }
    }

    /// <summary>
    /// Completes at once without sending anything and raises no result.
    /// </summary>
    public Task RfidAccess(string triggerId, RfidAccessParameters rfidAccessParameters)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Parses one frame per pass until cancelled; every answer is first handed to OnAnswerReceived,
    /// and each tag answer also becomes its own one-element observation list.
    /// </summary>
    private async Task ReceiveAnswersInBackground(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var answer = await ChainwayAnswerMessage.ParseFromChannel(Transport!.ReceiveChannelReader,
                    cancellationToken);
                // Null stands for a frame that failed its checks; reading continues with the next
                // frame.
                if (answer is null)
                {
                    continue;
                }

                OnAnswerReceived?.Invoke(answer);

                if (answer is ChainwayStartContinuousTagInventoryAnswerMessage tag)
                {
                    // The timestamp is the time of receipt, as the tag answer carries none.
                    OnObservations?.Invoke(new List<ReadPointObservation>
                    {
                        new()
                        {
                            Epc = new Epc(tag.Epc, new PcWord(tag.Pc)),
                            Rssi = tag.Rssi,
                            Antenna = tag.Antenna,
                            Timestamp = DateTime.UtcNow,
                        }
                    });
                }
            }
        }
        catch (OperationCanceledException)
        {
            Log.Information("Receiving answers is canceled");
        }
        catch (Exception ex)
        {
            // Any other exception ends the loop; it is not restarted here, so commands then time
            // out until the next connect.
            Log.Error(ex, "Error occurred while receiving an answer from the reader");
        }
    }

    /// <summary>
    /// Sends a command and waits for the first answer of type T; throws a TimeoutException when none
    /// comes within Timeout milliseconds.
    /// </summary>
    private async Task<T> SendAndReceiveSpecificAnswer<T>(ChainwayCommandMessage command,
        CancellationToken cancellationToken) where T : ChainwayAnswerMessage
    {
        // RunContinuationsAsynchronously keeps the waiting command's continuation off the receive
        // loop, which completes this source from inside the event.
        var answerReceived = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        // Answers of other types, such as tags during an inventory, are ignored; TrySetResult
        // keeps only the first match.
        void OnAnswer(ChainwayAnswerMessage answer)
        {
            if (answer is T typedAnswer)
            {
                answerReceived.TrySetResult(typedAnswer);
            }
        }

        // Subscribing before the write means an answer that arrives right away is not missed.
        await sendAndReceiveMessageSemaphore.WaitAsync(cancellationToken);
        OnAnswerReceived += OnAnswer;
        try
        {
            await Transport!.WriteToTransmitChannel(command.Serialize(), cancellationToken);
            return await answerReceived.Task.WaitAsync(TimeSpan.FromMilliseconds(Timeout), cancellationToken);
        }
        finally
        {
            // Runs on success, timeout and cancellation alike, so neither the handler nor the
            // semaphore is left held.
            OnAnswerReceived -= OnAnswer;
            sendAndReceiveMessageSemaphore.Release();
        }
    }
}
