/*
 * Connects a TcpClient to the configured address and port and pumps the socket's bytes into
 * TransportBase's receive channel. Connect replaces any earlier client, waits at most five
 * seconds, and on success takes the stream and starts the background receiver. BackgroundReceiver
 * reads chunks of up to 4096 bytes until cancelled; a zero-byte read or an I/O error raises
 * OnError unless the stop was requested. Writes go straight to the stream, and Disconnect stops
 * the receiver through the base class before disposing the stream and client.
 */
using System.Net.Sockets;
using HarmonyReaderCommon.Interfaces;
using Serilog;

namespace HarmonyReaderCommon.Transport;

/// <summary>
/// TCP client connection; a closed or failing connection raises OnError.
/// </summary>
public class EthernetTcpTransport : TransportBase<EthernetTcpTransport>, ITransport
{
    private static readonly ILogger Log = Serilog.Log.ForContext<EthernetTcpTransport>();

    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(5);

    private readonly EthernetTcpTransportParameters parameters;
    private TcpClient? tcpClient;
    private NetworkStream? stream;

    public bool IsConnected => tcpClient?.Connected ?? false;

    public EthernetTcpTransport(EthernetTcpTransportParameters transportParameters) : base(transportParameters)
    {
        parameters = transportParameters;
    }

    /// <summary>
    /// Returns false when the address cannot be reached within the timeout; cancellation of the
    /// token is thrown.
    /// </summary>
    public async Task<bool> Connect(CancellationToken cancellationToken)
    {
        Log.Information("Connecting to {Address}:{Port}", parameters.Address, parameters.Port);
        // Disposing the previous client first lets Connect run again after a failure or disconnect
        // without leaving the old socket open.
        tcpClient?.Dispose();
        tcpClient = new TcpClient();

        // The linked source ends the attempt when either the caller's token or the five-second
        // timeout fires, whichever comes first.
        using var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutCancellationTokenSource.CancelAfter(ConnectTimeout);
        try
        {
            // If only the timeout fired, the filtered catch below turns the cancellation into a
            // false return; if the caller's token fired, the exception reaches the caller.
            await tcpClient.ConnectAsync(parameters.Address, parameters.Port, timeoutCancellationTokenSource.Token);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            Log.Information("Connecting to {Address}:{Port} timed out", parameters.Address, parameters.Port);
            return false;
        }
        catch (SocketException e)
        {
            Log.Information("Connecting to {Address}:{Port} failed: {Message}", parameters.Address, parameters.Port, e.Message);
            return false;
        }

        // The stream must be set before StartBackgroundTasks, because the receiver dereferences it
        // as soon as it runs.
        stream = tcpClient.GetStream();
        StartBackgroundTasks();
        return true;
    }

    protected override async Task BackgroundReceiver(CancellationToken cancellationToken)
    {
        var buffer = new byte[4096];
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var count = await stream!.ReadAsync(buffer, cancellationToken);
                // A zero-length read means the remote side closed the connection; without this
                // return the loop would spin on empty reads.
                if (count == 0)
                {
                    Log.Information("Connection closed by {Address}:{Port}", parameters.Address, parameters.Port);
                    RaiseOnError();
                    return;
                }

                // buffer[..count] copies only the bytes just read, so the next read can reuse the
                // buffer.
                await WriteToReceiveChannel(buffer[..count]);
            }
        }
        catch (OperationCanceledException)
        {
            Log.Information("Receiving in background was canceled");
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException)
        {
            // An I/O or disposed error after cancellation comes from a requested stop, so OnError
            // is not raised for it.
            if (cancellationToken.IsCancellationRequested)
                return;
            Log.Information("Receiving in background failed: {Message}", e.Message);
            RaiseOnError();
        }
    }

    protected override async Task WriteToTransport(byte[] data, CancellationToken cancellationToken)
    {
        // Writing before a successful Connect, or after Disconnect, finds no stream and throws.
        if (stream == null)
        {
            throw new InvalidOperationException("Transport is not connected");
        }

        await stream.WriteAsync(data, cancellationToken);
    }

    public override async Task Disconnect(CancellationToken cancellationToken)
    {
        // The base call cancels the receiver and waits for it before the stream and client are
        // disposed below.
        await base.Disconnect(cancellationToken);
        stream?.Dispose();
        stream = null;
        tcpClient?.Dispose();
        tcpClient = null;
    }

    /// <summary>
    /// Unlike Disconnect, this neither cancels nor awaits the background receiver.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        stream?.Dispose();
        tcpClient?.Dispose();
        return ValueTask.CompletedTask;
    }
}
