// Stand-in for the Reader-Management web service of a Zebra FX reader (ZebraFxPeripheralService's RM calls):
// XML commands POSTed to /control over plain HTTP on a loopback address, port 80 as on the reader. It serves
// no HTTPS, so the service's first try on https fails and it falls back to http. Operations under
// motorm:readerDevice need the sessionID of the last doLogin; any other id gets error 197 (session expired).
using System.Collections.Concurrent;
using System.Net;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Devices.ZebraRm;

/// <summary>
/// StartAsync builds a Kestrel host on the given address and port, starts it, and runs every
/// request through Serve. Serve takes the readerDevice element in either namespace and treats its
/// first child other than sessionID as the operation. It records that name in Operations and then,
/// under one lock, either adds the session error or wraps Answer's elements in a reply element with
/// the same operation name. Answer reads parameters from the operation's motorm children and keeps
/// what the app set in public properties for inspection, returning fixed values for the status
/// reports.
/// </summary>
public sealed class ZebraRmDevice : IAsyncDisposable
{
    private static readonly XNamespace Rm = "urn:epcglobal:rm:xsd:1";
    private static readonly XNamespace Mo = "urn:motorfid:rm:xsd:1";
    private readonly WebApplication app;
    private readonly object gate = new();
    private int firmwareProgress;

    public string SessionId { get; private set; } = "";
    public int LoginCount { get; private set; }
    public string HostName { get; set; } = "FX9600F0A1B2";
    public string SerialNumber { get; set; } = "21345010500123";
    public string SoftwareVersion { get; set; } = "3.10.30";
    public string NumPorts { get; set; } = "4";
    public string MacAddress { get; set; } = "84:24:8D:F0:A1:B2";

    /// <summary>Region name → its standards (name, channels in kHz, channel selection allowed).</summary>
    public Dictionary<string, List<(string Standard, string Channels, bool ChannelSelection)>> Regions { get; } = new()
    {
        ["European Union"] = [("EU 302.208", "865700,866300,866900,867500", true)],
        ["USA"] = [("US FCC 15", "902750,903250,903750", false)],
    };

    public string ActiveRegionName { get; set; } = "USA";
    public string ActiveStandardName { get; set; } = "US FCC 15";
    public List<string> ChannelsUsed { get; set; } = ["1", "2", "3"];
    public bool ConfigChanged { get; set; }
    public int SaveCount { get; private set; }
    public List<string> NtpServers { get; } = [];
    public int RebootCount { get; private set; }
    public string? FirmwareImageUrl { get; private set; }
    public int FirmwareProgressPolls { get; private set; }
    public string? AutostartApp { get; private set; }

    /// <summary>Every setUserLED as "color" or "color blinking", in order.</summary>
    public ConcurrentQueue<string> Leds { get; } = new();

    /// <summary>Every operation received (element name), in order.</summary>
    public ConcurrentQueue<string> Operations { get; } = new();

    private ZebraRmDevice(IPAddress address, int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(1));
        builder.WebHost.ConfigureKestrel(o => o.Listen(address, port));
        app = builder.Build();
        app.Run(Serve);
    }

    public static async Task<ZebraRmDevice> StartAsync(IPAddress address, int port = 80)
    {
        var device = new ZebraRmDevice(address, port);
        await device.app.StartAsync();
        return device;
    }

    /// <summary>Forgets the session, as the reader does when it times out.</summary>
    public void ExpireSession() => SessionId = Guid.NewGuid().ToString("N");

    private async Task Serve(HttpContext context)
    {
        if (context.Request.Method != "POST" || context.Request.Path != "/control")
        {
            context.Response.StatusCode = 404;
            return;
        }

        var command = XDocument.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()).Root!;
        var device = command.Element(Mo + "readerDevice") ?? command.Element(Rm + "readerDevice")!;
        var operation = device.Elements().First(e => e.Name.LocalName != "sessionID");
        Operations.Enqueue(operation.Name.LocalName);

        var reply = new XElement(Rm + "reply", new XAttribute(XNamespace.Xmlns + "rm", Rm), new XAttribute(XNamespace.Xmlns + "motorm", Mo),
            new XElement(Rm + "id", command.Element(Rm + "id")?.Value), new XElement(Rm + "resultCode", "0"));
        lock (gate)
        {
            if (device.Name.Namespace == Mo && operation.Name.LocalName != "doLogin" && device.Element(Mo + "sessionID")?.Value != SessionId)
                reply.Add(new XElement(Rm + "error", new XElement(Rm + "name", "SESSION_EXPIRED"),
                    new XElement(Rm + "description", "Session expired"), new XElement(Mo + "customErrorCode", "197")));
            else
                reply.Add(new XElement(device.Name, new XElement(operation.Name, Answer(operation))));
        }

        context.Response.ContentType = "text/xml";
        await context.Response.WriteAsync(new XDocument(reply).ToString());
    }

    private object[] Answer(XElement operation)
    {
        string? Field(string name) => operation.Element(Mo + name)?.Value;
        XElement E(string name, object? content) => new(Mo + name, content);
        XElement List(IEnumerable<object> values) => E("returnValue", E("list", values));

        switch (operation.Name.LocalName)
        {
            case "doLogin":
                LoginCount++;
                SessionId = Guid.NewGuid().ToString("N");
                return [E("sessionID", SessionId)];
            case "getReaderDetails":
                return [E("HostName", HostName), E("SerialNumber", SerialNumber), E("SoftwareVersion", SoftwareVersion), E("NumPorts", NumPorts)];
            case "getNetworkInterfaceSettings":
                return [E("Interface", Field("Interface")), E("MACAddress", MacAddress)];
            case "getSupportedRegionList":
                return [List(Regions.Keys.Select(r => E("value", r)))];
            case "getRegionStandardList":
                return [List(Regions.GetValueOrDefault(Field("regionName") ?? "", []).Select(s => E("value", new[]
                    { E("standardName", s.Standard), E("isChannelSelectionSupported", s.ChannelSelection ? "true" : "false"), E("channelsSupported", s.Channels) })))];
            case "getActiveRegion":
                return [E("returnValue", new[] { E("regionName", ActiveRegionName), E("standardName", ActiveStandardName),
                    E("list", ChannelsUsed.Select(c => E("channelUsed", c))), E("doLBT", "false"), E("doHopping", ChannelsUsed.Count > 1 ? "true" : "false") })];
            case "setActiveRegion":
                ActiveRegionName = Field("regionName") ?? ActiveRegionName;
                ActiveStandardName = Field("standardName") ?? ActiveStandardName;
                ChannelsUsed = operation.Element(Mo + "list")?.Elements(Mo + "channelUsed").Select(c => c.Value).ToList() ?? [];
                ConfigChanged = true;
                return operation.Elements().Cast<object>().ToArray();
            case "hasConfigChanged":
                return [E("configChanged", ConfigChanged ? "true" : "false")];
            case "saveConfigChanges":
                SaveCount++;
                ConfigChanged = false;
                return [];
            case "discardConfigChanges":
                ConfigChanged = false;
                return [];
            case "setUserLED":
                Leds.Enqueue(Field("ledColor") + (Field("blink") == "true" ? " blinking" : ""));
                return [];
            case "setNTPConfig":
                NtpServers.Clear();
                NtpServers.Add(Field("Server") ?? "");
                ConfigChanged = true;
                return [];
            case "getNTPServers":
                return [new XElement(Rm + "returnValue", new XElement(Rm + "list", NtpServers.Select(s => new XElement(Rm + "value", s))))];
            case "autostarUserApp":
                AutostartApp = Field("appName");
                return [];
            case "shutDown":
                RebootCount++;
                return [];
            case "setFirmwareUpdateParams":
                FirmwareImageUrl = Field("imageLocationURL");
                return [];
            case "doFirmwareUpdate":
                firmwareProgress = 0;
                return [];
            case "getFirmwareUpdateProgress":
                FirmwareProgressPolls++;
                // Progress is scripted rather than measured: polls after doFirmwareUpdate report
                // 50, then 100, and stay at 100, always with activity Writing, and nothing is
                // fetched from the image URL.
                firmwareProgress = Math.Min(100, firmwareProgress + 50);
                return [E("updateProgress", firmwareProgress.ToString()), E("currentActivity", "Writing")];
            case "viewSystemLog":
                return [E("systemLogContent", "rmserver.elf: started")];
            case "getCPUUsage":
                return [E("user", "12"), E("system", "5")];
            case "getRAMUsage":
                return [E("total", "262144"), E("used", "131072"), E("free", "131072")];
            default:
                return [];
        }
    }

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }
}
