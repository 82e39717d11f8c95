// Stand-in for a Chainway UHF network reader (ChainwayPeripheralService's device): TCP, normally
// port 9160, on a loopback port.
// Frames both ways: A5 5A, whole-frame length u16 BE, command, data, XOR of length..data, 0D 0A;
// the answer code is the command plus one and set/stop answers carry a status byte (1 = success).
// Commands: 0x10 set power (u16 BE, 0.01 dBm), 0x20 set Gen2 (session, target, Q), 0x82 start the
// continuous inventory (tags answered as 0x83: PC, EPC, RSSI i16 BE in 0.1 dBm, antenna), 0x8C stop.
using System.Net;
using System.Net.Sockets;

namespace Devices.Chainway;

public sealed class ChainwayDevice : TcpReaderDevice
{
    public ChainwayDevice(int port = 0) : base(port)
    {
    }

    public string Epc { get; set; } = "E28011606000020D8C5A3B42";
    public int Antenna { get; set; } = 2;
    public int ReportIntervalInMs { get; set; } = 100;

    /// <summary>Answers power settings with status 0 (refused) when set.</summary>
    public bool RefusePower { get; set; }

    /// <summary>What the driver set: power in dBm and the Gen2 session, target and Q.</summary>
    public decimal? PowerInDbm { get; private set; }
    public int? Session { get; private set; }
    public int? Target { get; private set; }
    public int? Q { get; private set; }

    protected override async Task ServeFrames(NetworkStream reader)
    {
        var header = new byte[4];
        while (!cancellation.IsCancellationRequested)
        {
            await reader.ReadExactlyAsync(header, cancellation.Token);
            var rest = new byte[(header[2] << 8 | header[3]) - 4];
            await reader.ReadExactlyAsync(rest, cancellation.Token);
            await Answer(rest[0], rest[1..^3]);
        }
    }

    private async Task Answer(byte command, byte[] data)
    {
        switch (command)
        {
            case 0x10:
                if (!RefusePower) PowerInDbm = (data[0] << 8 | data[1]) / 100m;
                await Send(0x11, RefusePower ? (byte)0 : (byte)1);
                break;
            case 0x20:
                (Session, Target, Q) = (data[0], data[1], data[2]);
                await Send(0x21, 1);
                break;
            case 0x82:
                inventory = CancellationTokenSource.CreateLinkedTokenSource(cancellation.Token);
                _ = StreamTags(inventory.Token);
                break;
            case 0x8C:
                inventory?.Cancel();
                inventory = null;
                await Send(0x8D, 1);
                break;
        }
    }

    private async Task StreamTags(CancellationToken token)
    {
        var epc = Convert.FromHexString(Epc);
        try
        {
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(ReportIntervalInMs, token);
                var pc = epc.Length / 2 << 11;
                var tag = new List<byte> { (byte)(pc >> 8), (byte)pc };
                tag.AddRange(epc);
                tag.AddRange(new byte[] { 0xFD, 0xD7, (byte)Antenna }); // -55.3 dBm
                await Send(0x83, tag.ToArray());
            }
        }
        catch (Exception)
        {
            // stopped
        }
    }

    private async Task Send(byte code, params byte[] data)
    {
        var length = data.Length + 8;
        var frame = new List<byte> { 0xA5, 0x5A, (byte)(length >> 8), (byte)length, code };
        frame.AddRange(data);
        frame.Add(frame.Skip(2).Aggregate((byte)0, (check, b) => (byte)(check ^ b)));
        frame.AddRange(new byte[] { 0x0D, 0x0A });
        await Write(frame.ToArray());
    }
}
