/*
 * Connects a ClientWebSocket to a URI built from the parameters and feeds received message bytes
 * into TransportBase's receive channel. Connect replaces any earlier socket, skips certificate
 * checks on wss, waits at most five seconds, and starts the background receiver on success.
 * BackgroundReceiver reads up to 64 KB per receive, optionally appends '\n' at each message end so
 * line reads work, and raises OnError when the peer closes or the socket fails, unless the stop
 * was requested. Each write goes out as one whole text message. Disconnect stops the receiver
 * first, then closes an open socket's output side and disposes it.
 */
using System.Net.WebSockets;
using HarmonyReaderCommon.Interfaces;
using Serilog;

namespace HarmonyReaderCommon.Transport;

/// <summary>
/// WebSocket client connection to ws(s)://Address:Port/PostFix; a secure connection accepts the
/// reader's self-signed certificate. Received messages go byte by byte into the receive channel.
/// </summary>
public class WebSocketTransport : TransportBase<WebSocketTransport>, ITransport
{
    private static readonly ILogger Log = Serilog.Log.ForContext<WebSocketTransport>();

    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(5);

    private readonly WebSocketTransportParameters parameters;
    private ClientWebSocket? webSocket;

    public bool IsConnected => webSocket?.State == WebSocketState.Open;

    public WebSocketTransport(WebSocketTransportParameters transportParameters) : base(transportParameters)
    {
        parameters = transportParameters;
    }

    public async Task<bool> Connect(CancellationToken cancellationToken)
    {
        var uri = new Uri($"{(parameters.Secure ? "wss" : "ws")}://{parameters.Address}:{parameters.Port}/{parameters.PostFix}");
        Log.Information("Connecting to {Uri}", uri);
        // Disposing the previous socket first lets Connect run again after a failure or
        // disconnect.
        webSocket?.Dispose();
        webSocket = new ClientWebSocket();
        if (parameters.Secure)
        {
            webSocket.Options.RemoteCertificateValidationCallback = (_, _, _, _) => true;
        }

        // The linked source ends the attempt when either the caller's token or the five-second
        // timeout fires.
        using var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutCancellationTokenSource.CancelAfter(ConnectTimeout);
        try
        {
            // A timeout becomes a false return in the filtered catch below; cancellation by the
            // caller's own token reaches the caller.
            await webSocket.ConnectAsync(uri, timeoutCancellationTokenSource.Token);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            Log.Information("Connecting to {Uri} timed out", uri);
            return false;
        }
        catch (WebSocketException e)
        {
            Log.Information("Connecting to {Uri} failed: {Message}", uri, e.Message);
            return false;
        }

        // There is no stream to capture here; the receiver reads from the webSocket field
        // directly, so it must be set before this call.
        StartBackgroundTasks();
        return true;
    }

    protected override async Task BackgroundReceiver(CancellationToken cancellationToken)
    {
        var buffer = new byte[64 * 1024];
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // One receive fills at most the 64 KB buffer; a longer message arrives over
                // several iterations, with EndOfMessage true only on the last.
                var result = await webSocket!.ReceiveAsync(buffer, cancellationToken);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    Log.Information("WebSocket closed by the other side");
                    RaiseOnError();
                    return;
                }

                // buffer[..result.Count] copies just the received bytes, so the buffer can be
                // reused by the next receive.
                await WriteToReceiveChannel(buffer[..result.Count]);
                // The newline follows only the final piece, so a split message still becomes one
                // line: a 100 KB message yields 64 KB, then 36 KB plus '\n'.
                if (result.EndOfMessage && parameters.IncludeNewlineOnMessage)
                {
                    await WriteToReceiveChannel("\n"u8.ToArray());
                }
            }
        }
        catch (OperationCanceledException)
        {
            Log.Information("Receiving in background was canceled");
        }
        catch (Exception e) when (e is WebSocketException or ObjectDisposedException)
        {
            // A socket or disposed error after cancellation comes from a requested stop, so
            // OnError is not raised for it.
            if (cancellationToken.IsCancellationRequested)
                return;
            Log.Information("Receiving in background failed: {Message}", e.Message);
            RaiseOnError();
        }
    }

    protected override async Task WriteToTransport(byte[] data, CancellationToken cancellationToken)
    {
        if (webSocket == null)
        {
            throw new InvalidOperationException("Transport is not connected");
        }

        // endOfMessage true makes each call one complete text message, so one write maps to one
        // message on the other side.
        await webSocket.SendAsync(data, WebSocketMessageType.Text, true, cancellationToken);
    }

    public override async Task Disconnect(CancellationToken cancellationToken)
    {
        await base.Disconnect(cancellationToken);
        // Only an open socket can send a close frame; CloseOutputAsync sends it without waiting
        // for the other side's reply.
        if (webSocket is { State: WebSocketState.Open })
        {
            try
            {
                await webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, cancellationToken);
            }
            catch (Exception e)
            {
                // A failing close is only logged, so the disposal below still runs.
                Log.Information("Closing WebSocket failed: {Message}", e.Message);
            }
        }

        webSocket?.Dispose();
        webSocket = null;
    }

    /// <summary>
    /// Unlike Disconnect, this neither cancels nor awaits the background receiver, and sends no
    /// close frame.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        webSocket?.Dispose();
        return ValueTask.CompletedTask;
    }
}
