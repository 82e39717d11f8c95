// Stand-in for a Zebra FXR reader's IoT Connector (ZebraIotConnectorPeripheralService's device):
// the local REST API under /cloud/* and the data WebSocket /ws, both over HTTPS on port 443 of a
// loopback address, with a self-signed certificate made at start. Away from 127.0.0.1 every call
// but /cloud/localRestLogin (Basic) needs the Bearer token that login hands out.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Devices.ZebraFxr;

public sealed class ZebraFxrDevice : IAsyncDisposable
{
    private readonly WebApplication app;
    private readonly bool requireLogin;
    private readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> sockets = new();
    private CancellationTokenSource? readingCancellationTokenSource;
    private int eventNum;

    public string Token { get; private set; } = "";
    public string FirmwareVersion { get; set; } = "3.24.9";
    public List<string> Tags { get; set; } = ["303400000000000000000011", "303400000000000000000012"];
    public ConcurrentDictionary<int, bool> Gpi { get; } = new() { [1] = false, [2] = false, [3] = false, [4] = false };
    public ConcurrentDictionary<int, bool> Gpo { get; } = new() { [1] = false, [2] = false, [3] = false, [4] = false };
    public ConcurrentDictionary<int, bool> AntennaConnected { get; } = new() { [1] = true, [2] = true, [3] = false, [4] = false };
    public bool Reading => readingCancellationTokenSource != null;
    public int LoginCount { get; private set; }

    /// <summary>
    /// Every REST call as "METHOD /path?query" with its body.
    /// </summary>
    public ConcurrentQueue<(string Request, string Body)> Requests { get; } = new();

    public int ConnectionCount => sockets.Count;

    private ZebraFxrDevice(IPAddress address, int port)
    {
        requireLogin = !address.Equals(IPAddress.Loopback);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(1));
        builder.WebHost.ConfigureKestrel(o => o.Listen(address, port, l => l.UseHttps(MakeCertificate(address))));
        app = builder.Build();
        app.UseWebSockets();
        app.Run(Serve);
    }

    public static async Task<ZebraFxrDevice> StartAsync(IPAddress address, int port = 443)
    {
        var device = new ZebraFxrDevice(address, port);
        await device.app.StartAsync();
        return device;
    }

    private static X509Certificate2 MakeCertificate(IPAddress address)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest($"CN={address}", key, HashAlgorithmName.SHA256);
        var subjectAlternativeName = new SubjectAlternativeNameBuilder();
        subjectAlternativeName.AddIpAddress(address);
        request.CertificateExtensions.Add(subjectAlternativeName.Build());
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    /// <summary>
    /// Forgets the login token, as the reader does when its session times out.
    /// </summary>
    public void ExpireToken() => Token = Guid.NewGuid().ToString("N");

    private async Task Serve(HttpContext context)
    {
        var path = context.Request.Path.Value ?? "";
        if (path == "/ws" && context.WebSockets.IsWebSocketRequest)
        {
            await ServeWebSocket(context);
            return;
        }

        var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
        Requests.Enqueue(($"{context.Request.Method} {path}{context.Request.QueryString}", body));
        var authorization = context.Request.Headers.Authorization.ToString();
        if (path == "/cloud/localRestLogin")
        {
            if (!authorization.StartsWith("Basic "))
            {
                context.Response.StatusCode = 401;
                return;
            }

            LoginCount++;
            Token = Guid.NewGuid().ToString("N");
            await Reply(context, Message(0, $"Login successful:{Token}"));
            return;
        }

        if (requireLogin && authorization != $"Bearer {Token}")
        {
            context.Response.StatusCode = 401;
            await Reply(context, Message(401, "Unauthorized"));
            return;
        }

        await Reply(context, context.Request.Method == "GET" ? Get(path, context.Request.Query["region"]) : Put(path, body));
    }

    private JToken Get(string path, string? region) => path switch
    {
        "/cloud/readerCapabilities" => JObject.Parse(
            "{'capabilities':{'antennas':[{'port':1},{'port':2},{'port':3},{'port':4}],'numGPIs':4,'numGPOs':4}}"),
        "/cloud/version" => new JObject
            { ["model"] = "FXR90", ["serialNumber"] = "FXR90-0001", ["readerApplication"] = FirmwareVersion },
        "/cloud/network" => JObject.Parse(
            "{'networkInterface':{'eth0':{'macAddress':'84:24:8D:00:00:01'}},'macAddress':'84:24:8D:00:00:01'}"),
        "/cloud/region" => JObject.Parse(
            "{'region':'Europe','regulatoryStandard':'EU 302.208','lbtEnabled':'false','channelData':[865700,866300,866900,867500],'maxTxPowerSupported':300,'minTxPowerSupported':100}"),
        "/cloud/supportedRegionList" => JObject.Parse("{'SupportedRegions':['Europe']}"),
        "/cloud/supportedStandardList" when region == "Europe" => JObject.Parse(
            "{'SupportedStandards':[{'StandardName':'EU 302.208','region':'Europe','channeldata':[865700,866300,866900,867500],'isLBTConfigurable':'false','isHoppingConfigurable':true}]}"),
        "/cloud/supportedStandardList" => JObject.Parse("{'SupportedStandards':[]}"),
        "/cloud/gpi" => new JObject(Gpi.OrderBy(g => g.Key).Select(g => new JProperty($"{g.Key}", g.Value ? "HIGH" : "LOW"))),
        _ => Message(1, "Unknown path")
    };

    private JToken Put(string path, string body)
    {
        switch (path)
        {
            case "/cloud/start":
                if (readingCancellationTokenSource != null)
                    return Message(3, "Radio is already running");
                readingCancellationTokenSource = new CancellationTokenSource();
                _ = SendTagsWhileReading(readingCancellationTokenSource.Token);
                return Message(0, "OK");
            case "/cloud/stop":
                readingCancellationTokenSource?.Cancel();
                readingCancellationTokenSource = null;
                return Message(0, "OK");
            case "/cloud/gpo":
                var gpo = JObject.Parse(body);
                Gpo[(int)gpo["port"]!] = (bool)gpo["state"]!;
                return Message(0, "OK");
            case "/cloud/reboot":
                return Message(0, "/cloud/status");
            case "/cloud/mode" or "/cloud/region" or "/cloud/os":
                return Message(0, "OK");
            default:
                return Message(1, "Unknown path");
        }
    }

    private static JObject Message(int code, string message) => new() { ["code"] = code, ["message"] = message };

    private static async Task Reply(HttpContext context, JToken json)
    {
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(json.ToString(Newtonsoft.Json.Formatting.None));
    }

    private async Task SendTagsWhileReading(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                foreach (var tag in Tags)
                {
                    await SendToAll(new JObject
                    {
                        ["data"] = new JObject
                        {
                            ["eventNum"] = Interlocked.Increment(ref eventNum), ["format"] = "epc", ["idHex"] = tag,
                            ["antenna"] = 1, ["peakRssi"] = -55, ["phase"] = 12.5
                        },
                        ["timestamp"] = DateTime.UtcNow.ToString("o"),
                        ["type"] = "CUSTOM"
                    });
                }

                await Task.Delay(200, cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Sends one heartbeat with the current antenna, GPI and GPO states.
    /// </summary>
    public Task SendHeartbeatAsync()
    {
        static JObject States(IEnumerable<KeyValuePair<int, bool>> states, string high, string low) =>
            new(states.OrderBy(s => s.Key).Select(s => new JProperty($"{s.Key}", s.Value ? high : low)));

        return SendToAll(new JObject
        {
            ["type"] = "heartbeat",
            ["data"] = new JObject
            {
                ["radio_control"] = new JObject { ["antennas"] = States(AntennaConnected, "connected", "disconnected") },
                ["system"] = new JObject { ["GPI"] = States(Gpi, "HIGH", "LOW"), ["GPO"] = States(Gpo, "HIGH", "LOW") }
            }
        });
    }

    private async Task ServeWebSocket(HttpContext context)
    {
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        sockets[socket] = new SemaphoreSlim(1);
        try
        {
            var buffer = new byte[1024];
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(buffer, context.RequestAborted);
                if (result.MessageType == WebSocketMessageType.Close)
                    break;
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

    /// <summary>
    /// Each JSON object goes out as one whole WebSocket message, never as an array.
    /// </summary>
    private async Task SendToAll(JObject message)
    {
        var bytes = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
        foreach (var (socket, semaphore) in sockets)
        {
            await semaphore.WaitAsync();
            try
            {
                await socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                semaphore.Release();
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        readingCancellationTokenSource?.Cancel();
        foreach (var socket in sockets.Keys)
            socket.Abort();
        await app.StopAsync();
        await app.DisposeAsync();
    }
}
