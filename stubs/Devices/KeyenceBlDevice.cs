// Stand-in for a Keyence BL-series barcode reader on Ethernet (KeyenceBlPeripheralService's device):
// ASCII commands ending in CR on a loopback TCP port, each answered with one CR-terminated line.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Devices;

/// <summary>
/// Replies: SSET, DFLT, WP171, WPE01, SAVE, SEND → "OK"; RP17 → "171"; RPE0 → "E01"; LON → the
/// "type:subtype:data" line in <see cref="BarcodeData"/> or nothing when it is null (no code in
/// view); LOFF → "ERROR" (the reader's read-error output) after a LON without a read, else "OK";
/// anything else → "ERR00". Replies are sent 20 ms after the command, as a real reader takes a
/// moment to answer.
/// </summary>
public sealed class KeyenceBlDevice : IAsyncDisposable
{
    private readonly TcpListener listener;
    private readonly CancellationTokenSource cancellationTokenSource = new();
    private readonly ConcurrentDictionary<TcpClient, bool> clients = new();
    private bool readPending;

    /// <summary>
    /// The line sent for LON, e.g. "4:E:4901234567894" (EAN-13); null means no code is read.
    /// </summary>
    public string? BarcodeData { get; set; } = "4:E:4901234567894";

    public ConcurrentQueue<string> ReceivedCommands { get; } = new();

    public int ConnectionCount => clients.Count;

    public KeyenceBlDevice(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = AcceptLoop(cancellationTokenSource.Token);
    }

    private async Task AcceptLoop(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var client = await listener.AcceptTcpClientAsync(cancellationToken);
                clients[client] = true;
                _ = Serve(client, cancellationToken);
            }
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested)
        {
        }
    }

    private async Task Serve(TcpClient client, CancellationToken cancellationToken)
    {
        try
        {
            var stream = client.GetStream();
            var line = new StringBuilder();
            var buffer = new byte[256];
            while (!cancellationToken.IsCancellationRequested)
            {
                var count = await stream.ReadAsync(buffer, cancellationToken);
                if (count == 0)
                    break;
                foreach (var c in Encoding.ASCII.GetString(buffer, 0, count))
                {
                    if (c != '\r')
                    {
                        line.Append(c);
                        continue;
                    }

                    var command = line.ToString();
                    line.Clear();
                    ReceivedCommands.Enqueue(command);
                    var reply = Reply(command);
                    if (reply == null)
                        continue;
                    await Task.Delay(20, cancellationToken);
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(reply + "\r"), cancellationToken);
                }
            }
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

    private string? Reply(string command)
    {
        switch (command)
        {
            case "SSET" or "DFLT" or "WP171" or "WPE01" or "SAVE" or "SEND":
                return "OK";
            case "RP17":
                return "171";
            case "RPE0":
                return "E01";
            case "LON":
                readPending = BarcodeData == null;
                return BarcodeData;
            case "LOFF":
                var reply = readPending ? "ERROR" : "OK";
                readPending = false;
                return reply;
            default:
                return "ERR00";
        }
    }

    public ValueTask DisposeAsync()
    {
        cancellationTokenSource.Cancel();
        listener.Stop();
        foreach (var client in clients.Keys)
            client.Dispose();
        return ValueTask.CompletedTask;
    }
}
