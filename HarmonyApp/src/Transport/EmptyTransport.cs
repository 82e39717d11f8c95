using System.Threading.Channels;
using HarmonyReaderCommon.Interfaces;
using Serilog;

namespace HarmonyApp.Transport;

/// <summary>
/// Transport for peripherals whose own library does all the I/O (CSL over BLE): it only carries the
/// transport parameters, connects at once and never sends or receives anything.
/// </summary>
public class EmptyTransport : ITransport
{
    private static readonly ILogger Log = Serilog.Log.ForContext<EmptyTransport>();
    private readonly Channel<byte> receiveChannel = Channel.CreateUnbounded<byte>();

    public EmptyTransport(ITransportParameters transportParameters)
    {
        TransportParameters = transportParameters;
    }

    public ITransportParameters TransportParameters { get; }
    public bool IsConnected { get; private set; }
    public event Action OnError = () => { };
    public ChannelReader<byte> ReceiveChannelReader => receiveChannel.Reader;

    public Task<bool> Connect(CancellationToken cancellationToken)
    {
        Log.Information("Connecting empty transport for {Parameters}", TransportParameters);
        IsConnected = true;
        return Task.FromResult(true);
    }

    public Task Disconnect(CancellationToken cancellationToken)
    {
        IsConnected = false;
        return Task.CompletedTask;
    }

    public Task WriteToTransmitChannel(IEnumerable<byte> data, CancellationToken cancellationToken = default) => Task.CompletedTask;

    public Task<string> ReadLineFromReceiveChannel(CancellationToken cancellationToken) =>
        ReadLineFromReceiveChannel('\n', cancellationToken);

    /// <summary>Nothing is ever received, so this waits until cancelled.</summary>
    public async Task<string> ReadLineFromReceiveChannel(char endOfLine = '\n', CancellationToken cancellationToken = default)
    {
        await Task.Delay(Timeout.Infinite, cancellationToken);
        return string.Empty;
    }

    public ValueTask DisposeAsync()
    {
        IsConnected = false;
        return ValueTask.CompletedTask;
    }
}
