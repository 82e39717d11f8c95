// Runs one device stand-in until the end of input, so the launched app can be pointed at it:
//   dotnet run --project stubs/Devices -- keyence|llrp|kathrein|chainway|soltalin|zebrafs|obrovan <port>
//   dotnet run --project stubs/Devices -- zebrarm|sampo|fr      (127.0.0.1:80, 127.0.0.1:80, broker on 127.0.0.1:1883)
//   dotnet run --project stubs/Devices -- zebrafxr <address>    (port 443 of that loopback address)
// Input lines: tags <epc>...  gpi <port> high|low  antenna <id> connected|disconnected  barcode [<data>]  gpo  led
using System.Net;
using Devices;
using Devices.Chainway;
using Devices.Kathrein;
using Devices.Llrp;
using Devices.Obrovan;
using Devices.SoltaLin;
using Devices.ZebraFs;
using Devices.ZebraFxr;
using Devices.ZebraRm;

var port = 0;
var address = IPAddress.Loopback;
if (args.Length is < 1 or > 2 || (args.Length == 2 && !int.TryParse(args[1], out port) && !IPAddress.TryParse(args[1], out address!)))
{
    Console.Error.WriteLine("usage: Devices keyence|llrp|kathrein|chainway|soltalin|zebrafs|obrovan <port> | zebrarm|sampo|fr | zebrafxr <address>");
    return 2;
}

await using IAsyncDisposable device = args[0] switch
{
    "keyence" => new KeyenceBlDevice(port),
    "llrp" => new LlrpReaderStandIn(port),
    "kathrein" => new KathreinDevice(port),
    "chainway" => new ChainwayDevice(port),
    "soltalin" => new SoltaLinNurDevice(port),
    "zebrafs" => new ZebraFsDevice(port),
    "obrovan" => await ObrovanIdPos2Device.StartAsync(port),
    "zebrarm" => await ZebraRmDevice.StartAsync(IPAddress.Loopback),
    "zebrafxr" => await ZebraFxrDevice.StartAsync(address),
    "sampo" => new SoltaLinSampoHttpApi(),
    "fr" => new SoltaLinFrRpcDevice(),
    _ => throw new ArgumentException($"unknown device {args[0]}"),
};
if (device is SoltaLinFrRpcDevice fr)
{
    await fr.StartAsync();
}

Console.WriteLine($"{args[0]} listening");
string? line;
while ((line = Console.ReadLine()) is not null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var number = words.Length > 1 && int.TryParse(words[1], out var n) ? n : 0;
    var on = words.Length > 2 && words[2] is "high" or "connected";
    switch (words.FirstOrDefault(), device)
    {
        case ("tags", LlrpReaderStandIn llrp):
            llrp.Tags.Clear();
            llrp.Tags.AddRange(words.Skip(1));
            break;
        case ("tags", SoltaLinNurDevice nur):
            nur.Tags.Clear();
            nur.Tags.AddRange(words.Skip(1).Select(epc => (epc, (byte)0, (sbyte)-52)));
            break;
        case ("tags", ZebraFxrDevice fxr):
            fxr.Tags = words.Skip(1).ToList();
            break;
        case ("tags", ObrovanIdPos2Device pad):
            pad.Tags = words.Skip(1).ToList();
            break;
        case ("tags", KathreinDevice kathrein) when words.Length > 1:
            kathrein.Epc = words[1];
            break;
        case ("tags", ChainwayDevice chainway) when words.Length > 1:
            chainway.Epc = words[1];
            break;
        case ("gpi", LlrpReaderStandIn llrp):
            await llrp.SendGpiEvent((ushort)number, on);
            break;
        case ("gpi", SoltaLinNurDevice nur):
            await nur.SendIoChange(number, on);
            break;
        case ("gpi" or "antenna", ZebraFxrDevice fxr):
            // The FXR reports its states in heartbeats; the one before the change is what it is compared with.
            await fxr.SendHeartbeatAsync();
            (words[0] == "gpi" ? fxr.Gpi : fxr.AntennaConnected)[number] = on;
            await fxr.SendHeartbeatAsync();
            break;
        case ("antenna", LlrpReaderStandIn llrp):
            await llrp.SendAntennaEvent((ushort)number, on);
            break;
        case ("barcode", KeyenceBlDevice keyence):
            keyence.BarcodeData = words.ElementAtOrDefault(1);
            break;
        case ("barcode", ZebraFsDevice fs):
            fs.Barcode = words.ElementAtOrDefault(1);
            break;
        case ("gpo", LlrpReaderStandIn llrp):
            Console.WriteLine("gpo " + States(Enumerable.Range(1, llrp.GpoCount).Select(p => (p, llrp.GpoStates.GetValueOrDefault((ushort)p)))));
            break;
        case ("gpo", ZebraFxrDevice fxr):
            Console.WriteLine("gpo " + States(fxr.Gpo.Select(s => (s.Key, s.Value))));
            break;
        case ("led", ZebraRmDevice rm):
            while (rm.Leds.TryDequeue(out var led))
            {
                Console.WriteLine($"led {led}");
            }

            break;
        case (null, _):
            break;
        default:
            Console.WriteLine($"{args[0]} does not take: {line}");
            break;
    }
}

return 0;

static string States(IEnumerable<(int Port, bool High)> states) =>
    string.Join(' ', states.OrderBy(s => s.Port).Select(s => $"{s.Port}:{(s.High ? "high" : "low")}"));
