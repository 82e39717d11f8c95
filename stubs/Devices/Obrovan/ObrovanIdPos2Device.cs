// Stand-in for an Obrovan ID POS 2 RFID pad (ObrovanIdPos2PeripheralService's device): JSON text
// messages over a plain WebSocket (any path) on a loopback port. identify → identification;
// start_scan → scan_started, then one scanned_tag per tag in Tags; finalize_transaction →
// finalized_transaction. Errors and pad-side stops are sent on request of the caller.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Devices.Obrovan;

public sealed class ObrovanIdPos2Device : IAsyncDisposable
{
    private readonly WebApplication app;
    private readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> sockets = new();
    private int scanId;

    public List<string> Tags { get; set; } = ["303400000000000000000001", "303400000000000000000002"];

    public ConcurrentQueue<string> ReceivedMessages { get; } = new();

    public int ConnectionCount => sockets.Count;

    private ObrovanIdPos2Device(int port, IPAddress address)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(1));
        builder.WebHost.ConfigureKestrel(o => o.Listen(address, port));
        app = builder.Build();
        app.UseWebSockets();
        app.Run(Serve);
    }

    public static async Task<ObrovanIdPos2Device> StartAsync(int port, IPAddress? address = null)
    {
        var device = new ObrovanIdPos2Device(port, address ?? IPAddress.Loopback);
        await device.app.StartAsync();
        return device;
    }

    private async Task Serve(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = 400;
            return;
        }

        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        sockets[socket] = new SemaphoreSlim(1);
        try
        {
            var buffer = new byte[4096];
            var message = new StringBuilder();
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(buffer, context.RequestAborted);
                if (result.MessageType == WebSocketMessageType.Close)
                    break;
                message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                if (!result.EndOfMessage)
                    continue;
                var text = message.ToString();
                message.Clear();
                ReceivedMessages.Enqueue(text);
                await Answer(socket, JObject.Parse(text));
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            sockets.TryRemove(socket, out _);
        }
    }

    private async Task Answer(WebSocket socket, JObject request)
    {
        var now = DateTime.UtcNow.ToString("o");
        if (request["identify"] != null)
        {
            await Send(socket, new JObject
            {
                ["identification"] = new JObject
                {
                    ["device_name"] = "IDPOS2", ["mac_address"] = "00:1B:2C:3D:4E:5F",
                    ["system_id"] = "IDPOS2-0001", ["timestamp"] = now
                }
            });
        }
        else if (request["start_scan"] != null)
        {
            var id = Interlocked.Increment(ref scanId);
            await Send(socket, new JObject { ["scan_started"] = new JObject { ["scanId"] = id, ["timestamp"] = now } });
            foreach (var tag in Tags)
                await Send(socket, new JObject
                {
                    ["scanned_tag"] = new JObject { ["scan_id"] = id, ["epc_hex"] = tag, ["timestamp"] = now }
                });
        }
        else if (request["finalize_transaction"] != null)
        {
            await Send(socket, new JObject
            {
                ["finalized_transaction"] = new JObject { ["scan_id"] = scanId, ["timestamp"] = now }
            });
        }
    }

    /// <summary>
    /// Sends an error message, e.g. code -10 when the pad stops scanning by itself.
    /// </summary>
    public Task SendErrorAsync(int code, string description) =>
        SendToAll(new JObject { ["error"] = new JObject { ["code"] = code, ["description"] = description } });

    public Task SendStoppedScanAsync() =>
        SendToAll(new JObject
        {
            ["stopped_scan"] = new JObject { ["scan_id"] = scanId, ["timestamp"] = DateTime.UtcNow.ToString("o") }
        });

    private async Task SendToAll(JObject message)
    {
        foreach (var socket in sockets.Keys)
            await Send(socket, message);
    }

    /// <summary>
    /// One message per object, without a newline (the pad sends none).
    /// </summary>
    private async Task Send(WebSocket socket, JObject message)
    {
        if (!sockets.TryGetValue(socket, out var semaphore))
            return;
        await semaphore.WaitAsync();
        try
        {
            var bytes = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
            await socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
        }
        finally
        {
            semaphore.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        foreach (var socket in sockets.Keys)
            socket.Abort();
        await app.StopAsync();
        await app.DisposeAsync();
    }
}
