// Stand-in for the HTTP admin API of a SoltaLin Sampo reader (plain HTTP on port 80 of the reader,
// /Core/... paths), which SoltaLinSampoPeripheralService uses for first-boot setup, MAC address,
// firmware version and reboot. Any authorization is accepted.
using System.Collections.Concurrent;
using System.Net;
using System.Text;

namespace Devices.SoltaLin;

/// <summary>
/// POST /Core/Services/NurSvc/SetConfiguration (body kept), GET /Core/Hardware/Devices/IO port/Enable,
/// /Core/Hardware/Devices/External USB/Enable and /Core/Hardware/Reader/Reboot answer 200 with an
/// empty body; GET /Core/Network/Nic/Configs answers [{"nicConf": 32 characters then the MAC}];
/// GET /Core/SysInfo/OS/Info answers {"OSVersions":{"OS":"<version> build 17"}}. JSON is sent as
/// application/json. Anything else is 404.
/// </summary>
public sealed class SoltaLinSampoHttpApi : IAsyncDisposable
{
    private readonly HttpListener listener = new();

    public SoltaLinSampoHttpApi(int port = 80)
    {
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Serve();
    }

    public string MacAddress { get; set; } = "70:b3:d5:4a:00:2c";
    public string OsVersion { get; set; } = "4.2.1";

    /// <summary>Every request as "METHOD /unescaped/path", and the body of each SetConfiguration.</summary>
    public ConcurrentQueue<string> Requests { get; } = new();
    public ConcurrentQueue<string> Configurations { get; } = new();

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }

            var path = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath);
            Requests.Enqueue($"{context.Request.HttpMethod} {path}");
            string? json = null;
            switch (context.Request.HttpMethod, path)
            {
                case ("POST", "/Core/Services/NurSvc/SetConfiguration"):
                    using (var reader = new StreamReader(context.Request.InputStream))
                        Configurations.Enqueue(await reader.ReadToEndAsync());
                    break;
                case ("GET", "/Core/Hardware/Devices/IO port/Enable" or "/Core/Hardware/Devices/External USB/Enable"
                    or "/Core/Hardware/Reader/Reboot"):
                    break;
                case ("GET", "/Core/Network/Nic/Configs"):
                    json = $"[{{\"nicConf\":\"eth0;dhcp=1;mtu=1500;speed=auto;{MacAddress};ip=127.0.0.1\"}}]";
                    break;
                case ("GET", "/Core/SysInfo/OS/Info"):
                    json = $"{{\"OSVersions\":{{\"OS\":\"{OsVersion} build 17\"}}}}";
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }

            if (json != null)
            {
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(json));
            }

            context.Response.Close();
        }
    }

    public ValueTask DisposeAsync()
    {
        listener.Close();
        return ValueTask.CompletedTask;
    }
}
