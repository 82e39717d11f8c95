/*
 * Byte transport a peripheral talks through: Connect reports success as a bool,
 * WriteToTransmitChannel sends bytes, and received bytes are read from ReceiveChannelReader either
 * raw or as lines. OnError reports a connection that closed or failed.
 */
using System.Threading.Channels;

namespace HarmonyReaderCommon.Interfaces;

public interface ITransport : IAsyncDisposable
{
    public ITransportParameters TransportParameters { get; }
    public bool IsConnected { get; }
    public event Action OnError;
    public ChannelReader<byte> ReceiveChannelReader { get; }
    public Task<bool> Connect(CancellationToken cancellationToken);
    public Task Disconnect(CancellationToken cancellationToken);
    public Task WriteToTransmitChannel(IEnumerable<byte> data, CancellationToken cancellationToken = default);
    public Task<string> ReadLineFromReceiveChannel(CancellationToken cancellationToken);
    /// <summary>
    /// A call with no arguments resolves to this overload and reads up to '\n'; a call with only a
    /// token takes the overload above.
    /// </summary>
    public Task<string> ReadLineFromReceiveChannel(char endOfLine = '\n', CancellationToken cancellationToken = default);
}
