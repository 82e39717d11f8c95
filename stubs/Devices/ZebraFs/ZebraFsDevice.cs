// Stand-in for a Zebra FS-series fixed industrial scanner (ZebraFsPeripheralService's device):
// "TRIGGER\n" on the command TCP port starts a decode; the result goes out as one "value,type\n"
// line to every client of the result TCP port 25250 ("NOREAD,NOREAD" when no code is in view).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Devices.ZebraFs;

public sealed class ZebraFsDevice : IAsyncDisposable
{
    public const int ResultPort = 25250;

    private readonly TcpListener commandListener;
    private readonly TcpListener resultListener;
    private readonly CancellationTokenSource cancellationTokenSource = new();
    private readonly ConcurrentDictionary<TcpClient, bool> commandClients = new();
    private readonly ConcurrentDictionary<TcpClient, bool> resultClients = new();

    /// <summary>
    /// The "value,type" result of a decode, e.g. "4901234567894,EAN13"; null means no code in view.
    /// </summary>
    public string? Barcode { get; set; } = "4901234567894,EAN13";

    /// <summary>
    /// False leaves triggers unanswered, as while a decode is still running; SendResult answers.
    /// </summary>
    public bool AnswersTriggers { get; set; } = true;

    public ConcurrentQueue<string> ReceivedCommands { get; } = new();

    public int ResultConnectionCount => resultClients.Count;

    public int CommandConnectionCount => commandClients.Count;

    public ZebraFsDevice(int commandPort, IPAddress? address = null)
    {
        commandListener = new TcpListener(address ?? IPAddress.Loopback, commandPort);
        resultListener = new TcpListener(address ?? IPAddress.Loopback, ResultPort);
        commandListener.Start();
        resultListener.Start();
        _ = AcceptLoop(commandListener, commandClients, ServeCommands);
        _ = AcceptLoop(resultListener, resultClients, ServeResults);
    }

    private async Task AcceptLoop(TcpListener listener, ConcurrentDictionary<TcpClient, bool> clients,
        Func<TcpClient, CancellationToken, Task> serve)
    {
        var cancellationToken = cancellationTokenSource.Token;
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var client = await listener.AcceptTcpClientAsync(cancellationToken);
                clients[client] = true;
                _ = Serve(client, clients, serve, cancellationToken);
            }
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested)
        {
        }
    }

    private static async Task Serve(TcpClient client, ConcurrentDictionary<TcpClient, bool> clients,
        Func<TcpClient, CancellationToken, Task> serve, CancellationToken cancellationToken)
    {
        try
        {
            await serve(client, cancellationToken);
        }
        catch (Exception)
        {
        }
        finally
        {
            clients.TryRemove(client, out _);
            client.Dispose();
        }
    }

    private async Task ServeCommands(TcpClient client, CancellationToken cancellationToken)
    {
        using var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
        while (await reader.ReadLineAsync(cancellationToken) is { } command)
        {
            ReceivedCommands.Enqueue(command);
            if (command == "TRIGGER" && AnswersTriggers)
                await SendResult(Barcode ?? "NOREAD,NOREAD");
        }
    }

    /// <summary>
    /// The result port only sends; reading just notices the client closing.
    /// </summary>
    private static async Task ServeResults(TcpClient client, CancellationToken cancellationToken)
    {
        var buffer = new byte[64];
        while (await client.GetStream().ReadAsync(buffer, cancellationToken) > 0)
        {
        }
    }

    public async Task SendResult(string line)
    {
        var bytes = Encoding.ASCII.GetBytes(line + "\n");
        foreach (var client in resultClients.Keys)
            await client.GetStream().WriteAsync(bytes, cancellationTokenSource.Token);
    }

    /// <summary>
    /// Closes the command connections only, as when the command link fails.
    /// </summary>
    public void DropCommandConnections()
    {
        foreach (var client in commandClients.Keys)
            client.Dispose();
    }

    public ValueTask DisposeAsync()
    {
        cancellationTokenSource.Cancel();
        commandListener.Stop();
        resultListener.Stop();
        foreach (var client in commandClients.Keys.Concat(resultClients.Keys))
            client.Dispose();
        return ValueTask.CompletedTask;
    }
}
