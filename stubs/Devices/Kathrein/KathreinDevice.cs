// Stand-in for a Kathrein RRU reader (KathreinPeripheralService's device): KBRP over Ethernet
// (TCP, normally port 4007) on a loopback port. Frames: 5A 50, payload length u32 LE, payload, A5; payload = id u16 LE, then for
// replies (id | 0x8000, streamed tags id | 0xC000) a result flag byte and the data. Answers every
// command the Kathrein driver sends and streams a tag while the inventory runs.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Devices.Kathrein;

public sealed class KathreinDevice : TcpReaderDevice
{
    public KathreinDevice(int port = 0) : base(port)
    {
    }

    public uint SerialNumber { get; set; } = 12345;
    public string DeviceType { get; set; } = "RRU4500";
    public byte[] MacAddress { get; set; } = { 0x00, 0x17, 0x9E, 0x00, 0x00, 0x01 };
    public decimal MaximumPowerInDbm { get; set; } = 30.0m;
    public uint AntennaMask { get; set; } = 0x5;
    public string NtpServer { get; set; } = "";
    public string Epc { get; set; } = "3034257BF7194E4000001A85";
    public int ReportIntervalInMs { get; set; } = 100;

    /// <summary>Command ids this reader leaves unanswered.</summary>
    public HashSet<int> Unanswered { get; } = new();

    /// <summary>What the driver set: power per port, enabled ports, Q, session, target, result mask.</summary>
    public ConcurrentDictionary<int, decimal> PortPower { get; } = new();
    public ConcurrentDictionary<int, bool> EnabledAntennas { get; } = new();
    public int? InitialQ { get; private set; }
    public int? Session { get; private set; }
    public int? Target { get; private set; }
    public int? ExtendedResultMask { get; private set; }

    protected override async Task ServeFrames(NetworkStream reader)
    {
        while (!cancellation.IsCancellationRequested)
        {
            if (await ReadExactly(reader, 1) is not [0x5A]) continue;
            var type = (await ReadExactly(reader, 1))[0];
            if (type == 0x5F)
            {
                await ReadExactly(reader, 1);
                await Write(new byte[] { 0x5A, 0x5F, 0xA5 });
                continue;
            }

            var length = BitConverter.ToInt32(await ReadExactly(reader, 4));
            var payload = await ReadExactly(reader, length);
            await ReadExactly(reader, 1);
            await Answer(BitConverter.ToUInt16(payload), payload[2..]);
        }
    }

    private async Task<byte[]> ReadExactly(Stream reader, int count)
    {
        var buffer = new byte[count];
        await reader.ReadExactlyAsync(buffer, cancellation.Token);
        return buffer;
    }

    private async Task Answer(int id, byte[] data)
    {
        // Ids in Unanswered get no reply at all, unlike a real reader, so a driver waiting for the
        // answer hears nothing.
        if (Unanswered.Contains(id)) return;
        var reply = new List<byte>();
        switch (id)
        {
            // Q, session, target, port power and the result mask are only recorded here; the
            // streamed tags do not change with them, as they would on a reader that applies these
            // settings.
            case 0x19: ExtendedResultMask = data[0]; break;
            case 0x46: reply.AddRange(BitConverter.GetBytes(SerialNumber)); break;
            case 0x47: reply.AddRange(Ascii(DeviceType)); break;
            case 0x31: reply.AddRange(BitConverter.GetBytes((short)(MaximumPowerInDbm * 10))); break;
            case 0x83: InitialQ = data[0]; break;
            case 0x81: Session = data[0]; Target = data[1]; break;
            case 0x06:
                PortPower[data[0]] = BitConverter.ToInt16(data, 1) / 10m;
                if (PortPower[data[0]] == 0) EnabledAntennas.TryRemove(data[0], out var _);
                break;
            case 0x202: EnabledAntennas[data[0]] = true; break;
            case 0x05:
                reply.Add(data[0]);
                reply.AddRange(BitConverter.GetBytes((short)(PortPower.GetValueOrDefault(data[0]) * 10)));
                break;
            case 0x201: reply.AddRange(BitConverter.GetBytes(AntennaMask)); break;
            case 0x110:
                inventory = CancellationTokenSource.CreateLinkedTokenSource(cancellation.Token);
                _ = StreamTags(inventory.Token);
                break;
            case 0x118: inventory?.Cancel(); inventory = null; break;
            case 0x3FFF:
                var function = BitConverter.ToUInt16(data);
                reply.AddRange(data[..2]);
                if (function == 0x0027) reply.AddRange(MacAddress);
                if (function == 0x0002) reply.AddRange(Ascii(NtpServer));
                if (function == 0x0003) NtpServer = Encoding.ASCII.GetString(data, 3, data[2]);
                break;
            default:
                await Send(id | 0x8000, 0x80, reply);
                return;
        }

        await Send(id | 0x8000, 0, reply);
    }

    private async Task StreamTags(CancellationToken token)
    {
        var epc = Convert.FromHexString(Epc);
        try
        {
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(ReportIntervalInMs, token);
                // Each report comes from the lowest enabled port that has a power set, or from
                // port 1 when there is none. Apart from the time and EPC, it carries fixed values,
                // unlike a reader that reports what it measured.
                var port = PortPower.Keys.Where(EnabledAntennas.ContainsKey).DefaultIfEmpty(1).Min();
                var report = new List<byte> { (byte)port, 200 };
                report.AddRange(BitConverter.GetBytes((ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
                report.AddRange(BitConverter.GetBytes((ushort)(epc.Length / 2 << 11)));
                report.AddRange(BitConverter.GetBytes(865700u));
                report.AddRange(BitConverter.GetBytes((ushort)1234));
                report.AddRange(BitConverter.GetBytes((short)-553));
                report.Add((byte)epc.Length);
                report.AddRange(epc);
                await Send(0xC110, 0, report);
            }
        }
        catch (Exception)
        {
            // stopped
        }
    }

    private static IEnumerable<byte> Ascii(string text) => new[] { (byte)text.Length }.Concat(Encoding.ASCII.GetBytes(text));

    private Task Send(int id, byte resultFlag, List<byte> data)
    {
        var payload = new List<byte>(BitConverter.GetBytes((ushort)id)) { resultFlag };
        payload.AddRange(data);
        var frame = new List<byte> { 0x5A, 0x50 };
        frame.AddRange(BitConverter.GetBytes(payload.Count));
        frame.AddRange(payload);
        frame.Add(0xA5);
        return Write(frame.ToArray());
    }
}
