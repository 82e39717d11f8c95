using System.Text;
using System.Threading.Channels;
using HarmonyReaderCommon.Interfaces;
using Serilog;

namespace HarmonyReaderCommon.Transport;

/// <summary>
/// Shared part of the transports: received bytes go into one unbounded receive channel that the
/// peripherals read bytes or lines from, and a background receiver runs between
/// StartBackgroundTasks and Disconnect. T only sets the log context. Subclasses declare
/// IsConnected, Connect and DisposeAsync themselves.
/// </summary>
public abstract class TransportBase<T>
{
    private static readonly ILogger Log = Serilog.Log.ForContext<T>();

    private readonly Channel<byte> receiveChannel = Channel.CreateUnbounded<byte>();
    private CancellationTokenSource? backgroundCancellationTokenSource;
    private Task? backgroundReceiverTask;

    public ITransportParameters TransportParameters { get; }

    public event Action? OnError;

    public ChannelReader<byte> ReceiveChannelReader => receiveChannel.Reader;

    protected TransportBase(ITransportParameters transportParameters)
    {
        TransportParameters = transportParameters;
    }

    /// <summary>
    /// Drops bytes left over from an earlier connection, then starts the background receiver.
    /// </summary>
    protected void StartBackgroundTasks()
    {
        while (receiveChannel.Reader.TryRead(out _))
        {
        }

        backgroundCancellationTokenSource?.Cancel();
        backgroundCancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = backgroundCancellationTokenSource.Token;
        backgroundReceiverTask = Task.Run(() => BackgroundReceiver(cancellationToken), CancellationToken.None);
    }

    protected async Task WriteToReceiveChannel(byte[] data)
    {
        foreach (var b in data)
        {
            await receiveChannel.Writer.WriteAsync(b);
        }
    }

    protected void RaiseOnError()
    {
        try
        {
            OnError?.Invoke();
        }
        catch (Exception e)
        {
            Log.Warning(e, "Exception in invoking 'OnError'");
        }
    }

    protected abstract Task BackgroundReceiver(CancellationToken cancellationToken);

    protected abstract Task WriteToTransport(byte[] data, CancellationToken cancellationToken);

    /// <summary>
    /// Stops the background receiver and waits for it, at most until the token is cancelled.
    /// </summary>
    public virtual async Task Disconnect(CancellationToken cancellationToken)
    {
        backgroundCancellationTokenSource?.Cancel();
        if (backgroundReceiverTask != null)
        {
            try
            {
                await backgroundReceiverTask.WaitAsync(cancellationToken);
            }
            catch (Exception e)
            {
                Log.Information("Background receiver ended with {Message}", e.Message);
            }

            backgroundReceiverTask = null;
        }
    }

    public Task WriteToTransmitChannel(IEnumerable<byte> data, CancellationToken cancellationToken = default)
    {
        return WriteToTransport(data as byte[] ?? data.ToArray(), cancellationToken);
    }

    public Task<string> ReadLineFromReceiveChannel(CancellationToken cancellationToken)
    {
        return ReadLineFromReceiveChannel('\n', cancellationToken);
    }

    /// <summary>
    /// Waits for bytes up to the end-of-line character and returns them as UTF-8 text without it;
    /// with '\n' a preceding '\r' is dropped too.
    /// </summary>
    public async Task<string> ReadLineFromReceiveChannel(char endOfLine = '\n',
        CancellationToken cancellationToken = default)
    {
        var line = new List<byte>();
        while (true)
        {
            var b = await receiveChannel.Reader.ReadAsync(cancellationToken);
            if (b == endOfLine)
                break;
            line.Add(b);
        }

        if (endOfLine == '\n' && line.Count > 0 && line[^1] == '\r')
            line.RemoveAt(line.Count - 1);

        return Encoding.UTF8.GetString(line.ToArray());
    }
}
