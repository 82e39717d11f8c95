// Stands in for an LLRP 1.0.1 fixed UHF RFID reader (Jadak/ThingMagic, Impinj, Zebra FX) on a
// loopback TCP port: it answers the messages the LLRP reader services send, keeps the connection
// alive, reports its tags every ~200 ms while the ROSpec runs, answers each enabled AccessSpec
// once, reports its ROSpec starting and ending (at the next round), and can raise GPI and antenna
// events. Written from the LLRP framing, not from the client.

using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace Devices.Llrp;

/// <summary>
/// Serves one client at a time and keeps a single ROSpec whose added body it never reads, so tags
/// are reported on its own timer once that ROSpec is started. An LLRP reader runs a ROSpec by its
/// own triggers, antennas and report settings.
/// </summary>
public sealed class LlrpReaderStandIn : IAsyncDisposable
{
    private const uint ImpinjVendorId = 25882;

    private readonly TcpListener listener;
    private readonly CancellationTokenSource cancellation = new();
    private readonly SemaphoreSlim writeLock = new(1);
    private readonly Task acceptTask;
    private readonly List<AccessSpec> accessSpecs = new();
    private NetworkStream? stream;
    private bool roSpecAdded;
    private bool roSpecEnabled;
    private volatile bool roSpecRunning;
    private bool roSpecAnnounced;
    private uint roSpecId;
    private int keepalivePeriodMs = 10000;
    private uint nextMessageId = 1;

    /// <summary>Tag EPCs (hex); a 96-bit EPC is reported as EPC-96, any other as EPCData.</summary>
    public List<string> Tags { get; } = new() { "E28011606000020000000001", "E28011606000020000000002", "300833B2DDD9014000000000000A" };
    public ushort AntennaCount { get; set; } = 4;
    public ushort GpiCount { get; set; } = 4;
    public ushort GpoCount { get; set; } = 4;
    public ConcurrentDictionary<ushort, bool> GpoStates { get; } = new();
    public ConcurrentDictionary<ushort, bool> GpiStates { get; } = new();
    public ConcurrentDictionary<ushort, bool> AntennaConnected { get; } = new();
    public int ReportIntervalMs { get; set; } = 200;
    public int Port { get; }
    public bool RoSpecRunning => roSpecRunning;

    /// <summary>While true no KEEPALIVE is sent (a reader that went quiet).</summary>
    public bool KeepalivesPaused { get; set; }

    /// <summary>Every message received: type and body (header stripped).</summary>
    public ConcurrentQueue<(ushort Type, byte[] Body)> Received { get; } = new();

    public LlrpReaderStandIn(int port = 0)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        for (ushort i = 1; i <= AntennaCount; i++) AntennaConnected[i] = true;
        for (ushort i = 1; i <= GpiCount; i++) GpiStates[i] = false;
        acceptTask = AcceptLoop(cancellation.Token);
    }

    private sealed class AccessSpec
    {
        public uint Id;
        public bool Enabled;
        public string? TargetEpc;
        public List<(ushort Type, byte[] Body)> OpSpecs = new();
    }

    private async Task AcceptLoop(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            TcpClient client;
            // A second client is accepted only after the first leaves, and until then it gets no
            // ConnectionAttemptEvent; an LLRP reader answers a second connection at once with a
            // failed ConnectionAttemptEvent.
            try { client = await listener.AcceptTcpClientAsync(ct); }
            catch { return; }
            using (client)
            {
                stream = client.GetStream();
                roSpecAdded = roSpecEnabled = roSpecRunning = roSpecAnnounced = false;
                lock (accessSpecs) accessSpecs.Clear();
                using var session = CancellationTokenSource.CreateLinkedTokenSource(ct);
                // READER_EVENT_NOTIFICATION{ReaderEventNotificationData{UTCTimestamp, ConnectionAttemptEvent(success)}}
                await Send(63, Tlv(246, Timestamp(), Tlv(256, U16(0))));
                var keepalive = KeepaliveLoop(session.Token);
                var reports = ReportLoop(session.Token);
                try { await ReadLoop(session.Token); }
                catch { /* client went away */ }
                session.Cancel();
                roSpecRunning = false;
                await Task.WhenAll(keepalive, reports);
                stream = null;
            }
        }
    }

    private async Task ReadLoop(CancellationToken ct)
    {
        var header = new byte[10];
        while (!ct.IsCancellationRequested)
        {
            await stream!.ReadExactlyAsync(header, ct);
            var type = (ushort)(BinaryPrimitives.ReadUInt16BigEndian(header) & 0x3FF);
            var length = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(2));
            var id = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(6));
            var body = new byte[length - 10];
            await stream.ReadExactlyAsync(body, ct);
            Received.Enqueue((type, body));
            await Handle(type, id, body);
        }
    }

    private async Task Handle(ushort type, uint id, byte[] body)
    {
        switch (type)
        {
            case 1: await Send(11, Concat(Status(0), Capabilities()), id); break;
            case 2: await Send(12, Concat(Status(0), ReaderConfig(body[2])), id); break;
            case 3:
                foreach (var (t, b) in Params(body, 1))
                {
                    if (t == 219) GpoStates[BinaryPrimitives.ReadUInt16BigEndian(b)] = (b[2] & 0x80) != 0;
                    if (t == 220 && b[0] == 1) keepalivePeriodMs = (int)BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(1));
                }
                await Send(13, Status(0), id);
                break;
            case 20: roSpecAdded = true; roSpecEnabled = false; await Send(30, Status(0), id); break;
            case 21: roSpecAdded = roSpecEnabled = roSpecRunning = false; await Send(31, Status(0), id); break;
            case 22:
                var canStart = roSpecAdded && roSpecEnabled;
                // Any ROSpec ID is taken here, so starting with an ID other than the one added
                // still succeeds; an LLRP reader answers an unknown ROSpec ID with an error
                // status.
                roSpecId = BinaryPrimitives.ReadUInt32BigEndian(body);
                roSpecRunning |= canStart;
                await Send(32, Status(canStart ? (ushort)0 : (ushort)100), id);
                break;
            case 23: roSpecRunning = false; await Send(33, Status(0), id); break;
            case 24: roSpecEnabled = roSpecAdded; await Send(34, Status(roSpecAdded ? (ushort)0 : (ushort)100), id); break;
            case 25: roSpecEnabled = roSpecRunning = false; await Send(35, Status(0), id); break;
            case 26: await Send(36, Status(0), id); break;
            case 40: lock (accessSpecs) accessSpecs.Add(ParseAccessSpec(Params(body, 0)[0].Body)); await Send(50, Status(0), id); break;
            case 41: ChangeAccessSpec(body, a => accessSpecs.Remove(a), all: true); await Send(51, Status(0), id); break;
            case 42: ChangeAccessSpec(body, a => a.Enabled = true); await Send(52, Status(0), id); break;
            case 43: ChangeAccessSpec(body, a => a.Enabled = false); await Send(53, Status(0), id); break;
            case 44: await Send(54, Status(0), id); break;
            case 60: case 64: case 72: break;
            case 1023 when BinaryPrimitives.ReadUInt32BigEndian(body) == ImpinjVendorId && body[4] == 21:
                await Send(1023, Concat(U32(ImpinjVendorId), new byte[] { 22 }, Status(0)), id);
                break;
            default: await Send(100, Status(109), id); break;
        }
    }

    private void ChangeAccessSpec(byte[] body, Action<AccessSpec> change, bool all = false)
    {
        var id = BinaryPrimitives.ReadUInt32BigEndian(body);
        lock (accessSpecs)
            foreach (var accessSpec in accessSpecs.Where(a => a.Id == id || (all && id == 0)).ToList())
                change(accessSpec);
    }

    /// <summary>AccessSpec body: u32 id, u16 antenna, u8 protocol, u8 state, u32 ROSpec id, then
    /// the stop trigger, AccessCommand{C1G2TagSpec{C1G2TargetTag}, OpSpecs…} and report spec.</summary>
    private static AccessSpec ParseAccessSpec(byte[] body)
    {
        var accessSpec = new AccessSpec { Id = BinaryPrimitives.ReadUInt32BigEndian(body) };
        var command = Params(body, 12).First(p => p.Type == 209).Body;
        var commandParams = Params(command, 0);
        var targetTag = Params(commandParams[0].Body, 0)[0].Body;
        var maskBits = BinaryPrimitives.ReadUInt16BigEndian(targetTag.AsSpan(3));
        var dataOffset = 5 + (maskBits + 7) / 8;
        var dataBits = BinaryPrimitives.ReadUInt16BigEndian(targetTag.AsSpan(dataOffset));
        if (dataBits > 0)
            accessSpec.TargetEpc = Convert.ToHexString(targetTag, dataOffset + 2, (dataBits + 7) / 8);
        accessSpec.OpSpecs = commandParams.Skip(1).ToList();
        return accessSpec;
    }

    public Task SendGpiEvent(ushort port, bool state)
    {
        GpiStates[port] = state;
        return Send(63, Tlv(246, Timestamp(), Tlv(248, U16(port), new[] { (byte)(state ? 0x80 : 0) })));
    }

    public Task SendAntennaEvent(ushort antennaId, bool connected)
    {
        AntennaConnected[antennaId] = connected;
        return Send(63, Tlv(246, Timestamp(), Tlv(255, new[] { (byte)(connected ? 1 : 0) }, U16(antennaId))));
    }

    private async Task KeepaliveLoop(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                await Task.Delay(keepalivePeriodMs, ct);
                if (!KeepalivesPaused) await Send(62, Array.Empty<byte>());
            }
        }
        catch { /* ends with the session */ }
    }

    private async Task ReportLoop(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                await Task.Delay(ReportIntervalMs, ct);
                if (roSpecAnnounced != roSpecRunning)
                {
                    // ROSpecEvent: the ROSpec started (0) or ended (1) at this round.
                    roSpecAnnounced = roSpecRunning;
                    await Send(63, Tlv(246, Timestamp(), Tlv(249, new[] { (byte)(roSpecAnnounced ? 0 : 1) }, U32(roSpecId), U32(0))));
                }
                if (!roSpecRunning) continue;
                var reports = new List<byte[]>();
                lock (accessSpecs)
                {
                    foreach (var accessSpec in accessSpecs.Where(a => a.Enabled).ToList())
                    {
                        // Matches a tag only when its whole EPC equals the target data, ignoring
                        // mask, pointer and bank, and applies an untargeted spec to the first tag
                        // alone; an LLRP reader applies the spec to every tag its C1G2TargetTag
                        // matches.
                        var tagIndex = accessSpec.TargetEpc == null ? 0 : Tags.FindIndex(t => t == accessSpec.TargetEpc);
                        if (tagIndex < 0) continue;
                        var results = accessSpec.OpSpecs.Select(o => Execute(tagIndex, o)).ToArray();
                        reports.Add(TagReport(tagIndex, Concat(Tv(16, U32(accessSpec.Id)), Concat(results))));
                        // Each AccessSpec runs once whatever its stop trigger says; an LLRP reader
                        // keeps running a spec whose trigger sets no operation count.
                        accessSpecs.Remove(accessSpec); // operation count 1
                    }
                }
                // Every tag is reported each round, with antenna and RSSI taken from its position
                // in Tags rather than from any read, and the ROSpec's report settings are not
                // applied.
                reports.AddRange(Tags.Select((_, i) => TagReport(i, Array.Empty<byte>())));
                await Send(61, Concat(reports.ToArray()));
            }
        }
        catch { /* ends with the session */ }
    }

    /// <summary>Runs one OpSpec on tag memory: EPC bank = CRC, PC, EPC words; TID fixed; User zeros.</summary>
    private byte[] Execute(int tagIndex, (ushort Type, byte[] Body) opSpec)
    {
        var b = opSpec.Body;
        var opSpecId = b.AsSpan(0, 2).ToArray();
        switch (opSpec.Type)
        {
            case 341: // C1G2Read: u16 id, u32 password, u8 bank, u16 pointer, u16 count
                var bank = b[6] >> 6;
                var pointer = BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(7));
                var count = BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(9));
                var memory = bank switch
                {
                    1 => Convert.FromHexString("0000" + Pc(Tags[tagIndex]).ToString("X4") + Tags[tagIndex]),
                    2 => Convert.FromHexString("E2801160200000000000000" + tagIndex.ToString("X1")),
                    _ => new byte[64]
                };
                // Reading past the memory gives zero bytes with a success result, where a Gen2 tag
                // answers with a memory overrun error.
                var words = Enumerable.Range(pointer * 2, count * 2).Select(i => i < memory.Length ? memory[i] : (byte)0).ToArray();
                return Tlv(349, new byte[] { 0 }, opSpecId, U16(count), words);
            case 342: // C1G2Write: u16 id, u32 password, u8 bank, u16 pointer, u16 count, words
                var written = BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(9));
                var firstWord = BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(7));
                // EPC bank from word 1 (PC + EPC) or word 2 (EPC): the tag takes the new EPC.
                if (b[6] >> 6 == 1 && firstWord is 1 or 2 && written > 2 - firstWord)
                    Tags[tagIndex] = Convert.ToHexString(b, 11 + (2 - firstWord) * 2, (written - 2 + firstWord) * 2);
                return Tlv(350, new byte[] { 0 }, opSpecId, U16(written));
            case 343: // C1G2Kill
                // Kill reports success, but the tag stays in Tags and keeps being reported,
                // whereas a killed Gen2 tag never answers again.
                return Tlv(351, new byte[] { 0 }, opSpecId);
            case 1023 when BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(4)) == 1584: // ImpinjAuthenticate: the tag's response echoes the message
                return Tlv(1023, U32(ImpinjVendorId), U32(1585), new byte[] { 0 }, b.AsSpan(8, 2).ToArray(), b.AsSpan(16).ToArray());
            default:
                return Array.Empty<byte>();
        }
    }

    private static ushort Pc(string epc) => (ushort)(epc.Length / 4 << 11);

    private byte[] TagReport(int tagIndex, byte[] extra)
    {
        var epc = Convert.FromHexString(Tags[tagIndex]);
        var epcParameter = epc.Length == 12 ? Tv(13, epc) : Tlv(241, U16((ushort)(epc.Length * 8)), epc);
        return Tlv(240, epcParameter, Tv(1, U16((ushort)(tagIndex % 2 + 1))), Tv(6, new[] { (byte)(sbyte)(-50 - tagIndex) }),
            Tv(2, U64((ulong)(DateTime.UtcNow - DateTime.UnixEpoch).Ticks / 10)), Tv(12, U16(Pc(Tags[tagIndex]))), extra);
    }

    private byte[] Capabilities()
    {
        var general = Tlv(137, U16(AntennaCount), U16(0xC000), U32(26554), U32(1), U16(5), "1.0.0"u8.ToArray(),
            Tlv(139, U16(1), U16(0)), Tlv(139, U16(2), U16(10)), Tlv(141, U16(GpiCount), U16(GpoCount)),
            Concat(Enumerable.Range(1, AntennaCount).Select(a => Tlv(140, U16((ushort)a), U16(1), new byte[] { 1 })).ToArray()));
        var llrp = Tlv(142, new byte[] { 0x10, 1 }, U16(0), U32(1), U32(1), U32(1), U32(8), U32(4));
        var powerTable = Enumerable.Range(0, 21).Select(i => Tlv(145, U16((ushort)(i + 1)), U16((ushort)(1000 + i * 100)))).ToArray();
        var hopTable = Tlv(147, new byte[] { 1, 0 }, U16(4), U32(865700), U32(866300), U32(866900), U32(867500));
        var modeEntry = Tlv(329, U32(0), new byte[] { 0x80, 2, 0, 2 }, U32(640000), U32(1500), U32(6250), U32(25000), U32(0));
        var band = Tlv(144, Concat(powerTable), Tlv(146, new byte[] { 0x80 }, hopTable), Tlv(328, modeEntry));
        var regulatory = Tlv(143, U16(0), U16(2), band);
        var c1g2 = Tlv(327, new byte[] { 0 }, U16(1));
        return Concat(general, llrp, regulatory, c1g2);
    }

    private byte[] ReaderConfig(byte requested)
    {
        bool Wants(byte item) => requested == 0 || requested == item;
        var parts = new List<byte[]>();
        if (Wants(1)) parts.Add(Tlv(218, new byte[] { 0 }, U16(8), new byte[] { 0x02, 0x11, 0x22, 0xFF, 0xFE, 0x33, 0x44, 0x55 }));
        if (Wants(2)) parts.AddRange(AntennaConnected.OrderBy(a => a.Key).Select(a => Tlv(221, new[] { (byte)(a.Value ? 0x80 : 0) }, U16(a.Key), U16(0))));
        if (Wants(7)) parts.Add(Tlv(217, U32(0)));
        if (Wants(8)) parts.Add(Tlv(220, new byte[] { 1 }, U32((uint)keepalivePeriodMs)));
        if (Wants(9)) parts.AddRange(GpiStates.OrderBy(g => g.Key).Select(g => Tlv(225, U16(g.Key), new byte[] { 0x80, (byte)(g.Value ? 1 : 0) })));
        if (Wants(10)) parts.AddRange(GpoStates.OrderBy(g => g.Key).Select(g => Tlv(219, U16(g.Key), new[] { (byte)(g.Value ? 0x80 : 0) })));
        return Concat(parts.ToArray());
    }

    private async Task Send(ushort type, byte[] body, uint? id = null)
    {
        var s = stream;
        if (s == null) return;
        var message = Concat(U16((ushort)(1 << 10 | type)), U32((uint)(10 + body.Length)), U32(id ?? nextMessageId++), body);
        await writeLock.WaitAsync();
        try { await s.WriteAsync(message); }
        catch { /* client went away */ }
        finally { writeLock.Release(); }
    }

    /// <summary>Top-level TLV parameters of a body from an offset (TV parameters are not expected here).</summary>
    private static List<(ushort Type, byte[] Body)> Params(byte[] data, int offset)
    {
        var list = new List<(ushort, byte[])>();
        while (offset + 4 <= data.Length)
        {
            var type = (ushort)(BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(offset)) & 0x3FF);
            var length = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(offset + 2));
            list.Add((type, data.AsSpan(offset + 4, length - 4).ToArray()));
            offset += length;
        }
        return list;
    }

    private static byte[] Status(ushort code) => Tlv(287, U16(code), U16(0));
    private static byte[] Timestamp() => Tlv(128, U64((ulong)(DateTime.UtcNow - DateTime.UnixEpoch).Ticks / 10));
    private static byte[] Tlv(ushort type, params byte[][] parts)
    {
        var body = Concat(parts);
        return Concat(U16(type), U16((ushort)(body.Length + 4)), body);
    }
    private static byte[] Tv(byte type, byte[] value) => Concat(new[] { (byte)(0x80 | type) }, value);
    private static byte[] U16(ushort v) { var b = new byte[2]; BinaryPrimitives.WriteUInt16BigEndian(b, v); return b; }
    private static byte[] U32(uint v) { var b = new byte[4]; BinaryPrimitives.WriteUInt32BigEndian(b, v); return b; }
    private static byte[] U64(ulong v) { var b = new byte[8]; BinaryPrimitives.WriteUInt64BigEndian(b, v); return b; }
    private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

    public async ValueTask DisposeAsync()
    {
        cancellation.Cancel();
        listener.Stop();
        stream?.Dispose();
        try { await acceptTask; } catch { /* stopping */ }
    }
}
