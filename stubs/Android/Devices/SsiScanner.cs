// Stand-in for the barcode scanner of a Zebra RFD40/RFD8500 sled paired over classic Bluetooth, speaking Zebra's Simple
// Serial Interface (SSI) on the serial port profile: binary frames [length, opcode, source, status, data..., checksum
// (2 bytes, two's complement of the byte sum)]. It answers each host message with an ACK (a capabilities request with
// its reply), keeps the symbology parameters the host sends, and while a scan session runs decodes the label in view if
// its symbology is enabled (DECODE_DATA, resent when the host NAKs it). Other services of the sled can be offered too.
using Android.Bluetooth;

namespace Android.Devices;

public sealed class SsiScanner
{
    private const byte CmdAck = 0xD0, CmdNak = 0xD1, CapabilitiesRequest = 0xD3, CapabilitiesReply = 0xD4,
        StartSession = 0xE4, StopSession = 0xE5, ParamDefaults = 0xC8, ParamSend = 0xC6, DecodeData = 0xF3;

    /// <summary>Symbologies it can decode: SSI parameter number that enables it, and the code type it reports.</summary>
    public static readonly Dictionary<string, (int Parameter, byte Type)> Symbologies = new()
    {
        ["Code39"] = (7, 0x02),
        ["Ean8"] = (8, 0x03),
        ["Code93"] = (10, 0x0C)
    };

    private readonly object writeLock = new();
    private readonly HashSet<int> disabled = new();
    private BluetoothLink? link;
    private byte[]? lastSent;
    private CancellationTokenSource? session;

    public SsiScanner(string address, string name = "RFD40+_21345")
    {
        (Address, Name) = (address, name);
    }

    public string Address { get; }
    public string Name { get; }
    public (string Code, string Symbology)? LabelInView { get; set; }

    /// <summary>Line noise: the next decode goes out with a broken checksum.</summary>
    public bool CorruptNextDecode { get; set; }

    /// <summary>Opcodes of every frame received, oldest first.</summary>
    public List<byte> Received { get; } = new();
    public bool Enabled(string symbology) => !disabled.Contains(Symbologies[symbology].Parameter);

    private static BluetoothAdapter Radio =>
        ((BluetoothManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.BluetoothService)!).Adapter!;

    /// <summary>The user pairs the sled; otherServices are its other RFCOMM services by UUID.</summary>
    public void Pair(Dictionary<string, Func<Stream>>? otherServices = null)
    {
        otherServices ??= new();
        Radio.Pair(Address, Name, uuid => uuid == BluetoothAdapter.SerialPortUuid ? Open()
                : otherServices.TryGetValue(uuid, out var open) ? open() : null,
            [BluetoothAdapter.SerialPortUuid, .. otherServices.Keys]);
    }

    public void Unpair()
    {
        Radio.Unpair(Address);
        link?.Close();
    }

    private Stream Open()
    {
        link?.Close();
        var opened = new BluetoothLink();
        link = opened;
        _ = Serve(opened.DeviceSide);
        return opened.AppSide;
    }

    private async Task Serve(Stream stream)
    {
        var header = new byte[1];
        try
        {
            while (await stream.ReadAsync(header) == 1)
            {
                var frame = new byte[header[0] + 2];
                frame[0] = header[0];
                for (var read = 1; read < frame.Length;)
                {
                    read += await stream.ReadAsync(frame.AsMemory(read));
                }

                lock (Received) Received.Add(frame[1]);
                Handle(frame);
            }
        }
        catch (IOException)
        {
        }
    }

    private void Handle(byte[] frame)
    {
        switch (frame[1])
        {
            case CmdAck:
                return;
            case CmdNak:
                if (frame[4] == 0x01 && lastSent != null) Send(lastSent);
                return;
            case CapabilitiesRequest:
                Send(Frame(CapabilitiesReply, [0x00, 0x01, 0x02]));
                return;
            case ParamDefaults:
                disabled.Clear();
                break;
            case ParamSend:
                // 0xFF, then the parameter number (a page byte 240-242 for numbers above 239), then its value.
                var number = frame[5] >= 240 ? (frame[5] - 239) * 256 + frame[6] : frame[5];
                var enabled = frame[frame[0] - 1] == 0x01;
                if (enabled) disabled.Remove(number);
                else disabled.Add(number);
                break;
            case StartSession:
                Send(Frame(CmdAck, []));
                session?.Cancel();
                session = new CancellationTokenSource();
                _ = Decode(session.Token);
                return;
            case StopSession:
                session?.Cancel();
                break;
        }

        Send(Frame(CmdAck, []));
    }

    /// <summary>The session ends after a decode or when the host stops it.</summary>
    private async Task Decode(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            if (LabelInView is { } label && Symbologies.TryGetValue(label.Symbology, out var symbology) &&
                !disabled.Contains(symbology.Parameter))
            {
                Send(Frame(DecodeData, [symbology.Type, .. System.Text.Encoding.ASCII.GetBytes(label.Code)]));
                return;
            }

            await Task.Delay(50, token).ContinueWith(_ => { });
        }
    }

    private static byte[] Frame(byte opcode, byte[] data)
    {
        byte[] frame = [(byte)(4 + data.Length), opcode, 0x00, 0x00, .. data, 0, 0];
        var checksum = (ushort)-frame.Take(frame[0]).Sum(b => b);
        (frame[^2], frame[^1]) = ((byte)(checksum >> 8), (byte)checksum);
        return frame;
    }

    private void Send(byte[] frame)
    {
        lock (writeLock)
        {
            lastSent = frame;
            var wire = frame;
            if (CorruptNextDecode && frame[1] == DecodeData)
            {
                CorruptNextDecode = false;
                wire = [.. frame];
                wire[^1] ^= 0xFF;
            }

            try
            {
                link?.DeviceSide.Write(wire, 0, wire.Length);
            }
            catch (IOException)
            {
            }
        }
    }
}
