/*
 * Drives a Keyence BL barcode reader over a transport where every message ends in a carriage
 * return. Connect starts BackgroundReceiver before sending anything, because replies reach
 * RequestResponse only through that loop, which completes the shared responseCompletionSource with
 * each line it reads. Requests are serialized by a semaphore and wait up to three seconds for
 * their line. InitializeBarcodeReader then pushes a fixed settings sequence, and any unexpected
 * reply makes Connect disconnect and return false. BarcodeRead sends the enable command and raises
 * OnBarcodeRead with the parsed reply, or on timeout or cancellation sends the disable command and
 * raises OnNoBarcodeRead.
 */
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.Readers;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using System.Text;
using ILogger = Serilog.ILogger;

namespace HarmonyReaderCommon.Peripherals.Keyence;

public class KeyenceBlPeripheralService:GenericPeripheralService, IPeripheralBarcodeInterface
{
    public event Action? OnNoBarcodeRead;
    public event Action<BarcodeActionParameters>? OnBarcodeRead;
    /// <summary>
    /// Lets one request through at a time, so a reply cannot be matched to the wrong request.
    /// </summary>
    private readonly SemaphoreSlim messageSemaphore = new(1, 1);

    /// <summary>
    /// Set by RequestResponse and completed by TryReadMessage on the receiver loop; null whenever
    /// no request is waiting.
    /// </summary>
    private TaskCompletionSource<string?>? responseCompletionSource;
    /// <summary>
    /// Cancels the current request's timeout delay; BarcodeRead cancels it to end a read that is
    /// still waiting.
    /// </summary>
    private CancellationTokenSource? responseCancellationTokenSource;                                                                    
        
    /// <summary>
    /// Milliseconds a request waits for its reply line.
    /// </summary>
    private const int ResponseTimeout = 3000;

    private CancellationTokenSource? backgroundReceiverCancellationTokenSource;
    private Task backgroundReceiverTask = null!;

    private static readonly ILogger Log = Serilog.Log.ForContext<KeyenceBlPeripheralService>();
        
    public KeyenceBlPeripheralService(ITransport transport):base(transport)
    {
    }
        
    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        if (Transport == null!)
        {
            throw new NullReferenceException("Transport should not be null");
        }
            
        if (!await base.Connect(cancellationToken))
        {
            return false;
        }
            
        cancellationToken.ThrowIfCancellationRequested();
        backgroundReceiverCancellationTokenSource = new CancellationTokenSource();
        // Not awaited: it runs until Disconnect cancels it, and it must already be running when
        // InitializeBarcodeReader sends its first request.
        backgroundReceiverTask = BackgroundReceiver(backgroundReceiverCancellationTokenSource.Token);

        try
        {
            await InitializeBarcodeReader();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception in initializing Keyence BL Barcode Reader");
            // Disconnect gets its own five-second token rather than the connect token.
            var timeoutToken = new CancellationTokenSource(TimeSpan.FromSeconds(5)).Token;
            await Disconnect(timeoutToken);
            return false;
        }
            
        return true;
    }
        
    /// <summary>
    /// Each step throws on a mismatched reply, so a failure stops the sequence at that step and
    /// Connect reports false. Each parameter write is followed by a read-back whose exact reply is
    /// checked.
    /// </summary>
    private async Task InitializeBarcodeReader()
    {
        //S-Setting - DFLT-Default - WP17-Write parameter table 17 - RP17-Read parameter table 17 - WPE01-Write parameter special 01 - RPE01-Read parameter special 01 - SAVE-save - SEND-send
        await RequestResponseWithValidation(KeyenceBarcodeMessages.OpenSettingsMode, KeyenceBarcodeMessages.OkResponse);
        await RequestResponseWithValidation(KeyenceBarcodeMessages.DefaultSettings, KeyenceBarcodeMessages.OkResponse);
        await RequestResponseWithValidation("WP171", KeyenceBarcodeMessages.OkResponse); // Serial number output
        await RequestResponseWithValidation("RP17","171"); // Validate serial number output
        await RequestResponseWithValidation("WPE01", KeyenceBarcodeMessages.OkResponse); // EAN8/13 to EAN/JAN format
        await RequestResponseWithValidation("RPE0", "E01"); // Validate EAN8/13 to EAN/JAN format
        await RequestResponseWithValidation(KeyenceBarcodeMessages.SaveSettings, KeyenceBarcodeMessages.OkResponse);
        await RequestResponseWithValidation(KeyenceBarcodeMessages.CloseSettingsMode, KeyenceBarcodeMessages.OkResponse);
    }

    public async Task BarcodeRead()
    {
        // Returns without raising either event when not connected.
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }
        
        // Cancel barcode read if one is active.
        responseCancellationTokenSource?.Cancel();

        // A read already waiting sees its delay cancelled, throws OperationCanceledException and
        // takes the no-read path; this call queues on the semaphore meanwhile.
        var (success, readBarcode) = await TryRequestResponse(KeyenceBarcodeMessages.EnableBarcodeReader);
        if (success)
        {
            // The reply line to the enable command is the barcode data itself, for example
            // "5:0:ABC".
            var barcodeParameters = KeyenceBarcodeTypes.ParseBarcode(readBarcode);
            OnBarcodeRead?.Invoke(barcodeParameters);
        }
        else
        {
            // Its outcome is ignored; OnNoBarcodeRead is raised either way.
            await TryRequestResponse(KeyenceBarcodeMessages.DisableBarcodeReader);
            OnNoBarcodeRead?.Invoke();
        }
    }

    /// <summary>
    /// Cancellation and disposal are logged and the loop checks its token again, so it ends once
    /// Disconnect has cancelled it. Any other error starts a disconnect without awaiting it and
    /// ends the loop.
    /// </summary>
    private async Task BackgroundReceiver(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await TryReadMessage(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                Log.Information("Operation canceled");
            }
            catch (ObjectDisposedException)
            {
                Log.Information("Connection disposed");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Exception in BackgroundReceiver");
                _ = Disconnect();
                break;
            }
        }
    }
    
    
    /// <summary>
    /// Replies are compared as exact strings. On ERR00 it first tries to close settings mode, which
    /// itself throws on a bad reply, then throws so the caller's sequence stops.
    /// </summary>
    private async Task RequestResponseWithValidation(string request, string expectedResponse)
    {
        var response = await RequestResponse(request);
        if (response != expectedResponse)
        {
            Log.Warning("Received unexpected response, expected: {Expected}, received: {Received}", expectedResponse, response);
            if(response.Equals("ERR00"))
            {
                await RequestResponseWithValidation(KeyenceBarcodeMessages.CloseSettingsMode, KeyenceBarcodeMessages.OkResponse);
            }
            throw new Exception("Unexpected response");
        }
    }
    
    
    /// <summary>
    /// After logging, turns timeout, cancellation and any other error into (false, empty string),
    /// so BarcodeRead never sees an exception from the request.
    /// </summary>
    private async Task<(bool succeeded, string message)> TryRequestResponse(string request)
    {
        try
        {
            var message = await RequestResponse(request);
            return (true, message);
        }
        catch (TimeoutException)
        {
            Log.Information("Request {Request} has timed out", request);
        }
        catch (OperationCanceledException)
        {
            Log.Information("Request {Request} has been canceled", request);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Something went wrong while sending a request");
        }

        return (false, string.Empty);
    }

    /// <summary>
    /// Only one request may be in flight, because a reply is matched to the request purely by
    /// arriving while responseCompletionSource is set.
    /// </summary>
    private async Task<string> RequestResponse(string message)
    {
        try
        {
            await messageSemaphore.WaitAsync();
            responseCancellationTokenSource = new CancellationTokenSource();
            
            // Set before sending, so a reply that arrives quickly still completes this request.
            responseCompletionSource = new TaskCompletionSource<string?>();
            await SendMessage(message);
            // The three-second timer starts only after the send completes.
            var timeoutTask = Task.Delay(ResponseTimeout, responseCancellationTokenSource.Token);
            await Task.WhenAny(responseCompletionSource.Task, timeoutTask);

            // Checked first, so a reply that lands together with a cancel or timeout is still
            // returned.
            if (responseCompletionSource.Task.IsCompleted)
            {
                return responseCompletionSource?.Task.Result!;
            }

            // A cancelled delay means the token was cancelled from outside, as BarcodeRead does,
            // rather than the time running out.
            if (timeoutTask.IsCanceled)
            {
                throw new OperationCanceledException();
            }

            throw new TimeoutException();
        }
        finally
        {
            // Clearing the source first makes any late reply show up as unexpected in
            // TryReadMessage; cancelling stops the pending delay.
            responseCompletionSource = null;
            responseCancellationTokenSource?.Cancel();
            responseCancellationTokenSource?.Dispose();
            responseCancellationTokenSource = null;
            messageSemaphore.Release();
        }
    }
    
    private async Task TryReadMessage(CancellationToken cancellationToken)
    {
        // Waits until a line ending in a carriage return arrives.
        var message = await Transport.ReadLineFromReceiveChannel('\r', cancellationToken);
        Log.Information("Keyence RX: {Message}", message);
        // With no request waiting, the line is only logged and dropped.
        if (responseCompletionSource == null)
        {
            Log.Warning("Unexpected message {Message}", message);
        }
        // TrySetResult ignores a second line that arrives before RequestResponse clears the
        // source.
        responseCompletionSource?.TrySetResult(message);
    }
    
    private async Task SendMessage(string message)
    {
        Log.Information("Keyence TX: {Message}", message);
        // The carriage return ends each command, matching the delimiter the receiver reads by.
        var data = Encoding.UTF8.GetBytes(message + '\r');
        await Transport.WriteToTransmitChannel(data, RunCancellationToken);
    }
    
    /// <summary>
    /// Errors while stopping the receiver are logged and swallowed, so the base disconnect always
    /// runs.
    /// </summary>
    protected override async Task Disconnect(CancellationToken cancellationToken)
    {
        try
        {
            backgroundReceiverCancellationTokenSource?.Cancel();
            if (backgroundReceiverTask != null)
            {
                await backgroundReceiverTask;
            }
            Log.Information("Disconnected");
        }
        catch (TimeoutException)
        {
            Log.Information("Timeout in Disconnect");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception in Disconnect");
        }

        await base.Disconnect(cancellationToken);
    }

}
