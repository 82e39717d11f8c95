// Runs one device stand-in on 127.0.0.1 until the end of input, so the launched app can be pointed at it:
//   dotnet run --project stubs/Devices -- keyence|llrp|kathrein|chainway|soltalin|zebrafs <port>
using Devices;
using Devices.Chainway;
using Devices.Kathrein;
using Devices.Llrp;
using Devices.SoltaLin;
using Devices.ZebraFs;

if (args.Length != 2 || !int.TryParse(args[1], out var port))
{
    Console.Error.WriteLine("usage: Devices keyence|llrp|kathrein|chainway|soltalin|zebrafs <port>");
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
    _ => throw new ArgumentException($"unknown device {args[0]}"),
};
Console.WriteLine($"{args[0]} listening on 127.0.0.1:{port}");
while (Console.ReadLine() is not null)
{
}
return 0;
