// Shared part of the stand-in network readers that serve one TCP client at a time on a loopback port
// (Kathrein, Chainway): the listener, the accept loop, locked writes, the running inventory and shutdown.
// Each device reads and answers its own frames in ServeFrames.
using System.Net;
using System.Net.Sockets;

namespace Devices;

public abstract class TcpReaderDevice : IAsyncDisposable
{
    private readonly TcpListener listener;
    private readonly SemaphoreSlim writeLock = new(1);
    private NetworkStream? stream;
    protected readonly CancellationTokenSource cancellation = new();
    protected CancellationTokenSource? inventory;

    protected TcpReaderDevice(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = AcceptAsync();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
    public bool Reading => inventory is not null;

    /// <summary>Reads and answers the client's frames until it goes or the device stops.</summary>
    protected abstract Task ServeFrames(NetworkStream reader);

    private async Task AcceptAsync()
    {
        try
        {
            while (!cancellation.IsCancellationRequested)
            {
                var client = await listener.AcceptTcpClientAsync(cancellation.Token);
                _ = ServeAsync(client);
            }
        }
        catch (Exception)
        {
            // listener stopped
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        stream = client.GetStream();
        try
        {
            await ServeFrames(stream);
        }
        catch (Exception)
        {
            // client gone
        }
        finally
        {
            inventory?.Cancel();
            inventory = null;
        }
    }

    protected async Task Write(byte[] bytes)
    {
        await writeLock.WaitAsync();
        try
        {
            await stream!.WriteAsync(bytes);
        }
        finally
        {
            writeLock.Release();
        }
    }

    public ValueTask DisposeAsync()
    {
        cancellation.Cancel();
        listener.Stop();
        stream?.Dispose();
        return ValueTask.CompletedTask;
    }
}
