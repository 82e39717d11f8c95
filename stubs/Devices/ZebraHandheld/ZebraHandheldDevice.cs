// Stand-in for a Zebra handheld RFID reader (RFD40, RFD8500, RFD2000 sled, MC3300R) answering the Zebra ASCII commands:
// one command per line ("getcapabilities", "setantennaconfiguration .p 270", ...), answered with lines of comma-separated
// "key:value" pairs and a closing "Status:OK". While an inventory runs it reports each tag in the field as
// "EPC:<hex>,PC:<hex>,RSSI:<dBm>" every 100 ms; trigger presses come as "TriggerEvent:pressed|released". The app reaches it
// as a byte stream (Bluetooth RFCOMM, USB CDC) or as text lines (the Zebra RFID service).
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Channels;

namespace Devices.ZebraHandheld;

/// <summary>
/// Each link is a reply callback kept in a shared list. Text written to a link is buffered until a
/// newline. Every complete line is then logged in Commands, split into a command word and
/// dot-prefixed options, and answered under the same lock that guards the list. OpenStream wraps a
/// link in a stream whose reads return the replies as ASCII lines ending in CR LF. Replies and
/// inventory reports go only to the link that sent the command, while trigger events go to every
/// link open at that moment. Tag state comes only from Tags, which no command changes.
/// </summary>
public sealed class ZebraHandheldDevice
{
    private readonly List<Action<string>> links = new();
    private readonly object sync = new();
    private CancellationTokenSource? inventory;
    private string? selectedTag;

    /// <summary>Tags in the field: EPC → user memory (hex).</summary>
    public ConcurrentDictionary<string, string> Tags { get; } = new();

    /// <summary>Every command line received, in order.</summary>
    public ConcurrentQueue<string> Commands { get; } = new();

    public string Model { get; init; } = "RFD40";
    public string SerialNumber { get; init; } = "21345";

    public bool InventoryRunning => inventory != null;

    /// <summary>A byte stream to the reader: lines written to it are commands, replies are read from it.</summary>
    public Stream OpenStream()
    {
        var stream = new LinkStream();
        stream.Writer = OpenLink(line => stream.Deliver(Encoding.ASCII.GetBytes(line + "\r\n")));
        return stream;
    }

    /// <summary>A text link: returns where to write command text (one or more CR LF separated lines); reply lines go to output.</summary>
    public Action<string> OpenLink(Action<string> output)
    {
        lock (sync)
        {
            links.Add(output);
        }

        var pending = new StringBuilder();
        return text =>
        {
            lock (pending)
            {
                pending.Append(text);
                var lines = pending.ToString().Split('\n');
                pending.Clear().Append(lines[^1]);
                foreach (var line in lines[..^1])
                {
                    Receive(line.TrimEnd('\r'), output);
                }
            }
        };
    }

    public void PressTrigger(bool pressed) => Notify($"TriggerEvent:{(pressed ? "pressed" : "released")}");

    private void Notify(string line)
    {
        List<Action<string>> all;
        lock (sync)
        {
            all = links.ToList();
        }

        all.ForEach(link => link(line));
    }

    private void Receive(string line, Action<string> reply)
    {
        if (line.Length == 0)
        {
            return;
        }

        Commands.Enqueue(line);
        var words = line.Split(' ');
        var options = Options(words.Skip(1));
        lock (sync)
        {
            switch (words[0])
            {
                case "getcapabilities":
                    foreach (var (name, value) in new[] { ("MODEL_NAME", Model), ("SERIAL_NUMBER", SerialNumber),
                                 ("MANUFACTURER_NAME", "Zebra Technologies"), ("MIN_POWER", "40"), ("MAX_POWER", "270") })
                    {
                        reply($"Name:{name},Value:{value}");
                    }

                    break;
                case "getversion":
                    reply("Device:GENX_DEVICE,Version:3.1.2");
                    reply("Device:BLUETOOTH,Version:1.0.7");
                    break;
                case "getallsupportedregions":
                    reply("RegionCode:EU,Name:European Union");
                    reply("RegionCode:USA,Name:United States");
                    break;
                case "getregion":
                    var usa = options.GetValueOrDefault("region") == "USA";
                    reply($"RegionCode:{options.GetValueOrDefault("region")},HoppingConfigurable:{usa}," +
                          $"SupportedChannels:{(usa ? "902750 915250 927250" : "865700 866300 866900 867500")}");
                    break;
                case "getsupportedlinkprofiles":
                    reply("RFModeIndex:0,DivideRatio:64/3,BDR:640000,M:1,FLM:PR_ASK,PIE:1500,MinTari:6250,MaxTari:6250," +
                          "StepTari:0,SpectralMaskIndicator:MI,EPCHAGT&CConformance:false");
                    break;
                case "inventory":
                    inventory?.Cancel();
                    inventory = new CancellationTokenSource();
                    _ = Inventory(reply, inventory.Token);
                    break;
                case "abort":
                    inventory?.Cancel();
                    inventory = null;
                    break;
                case "setaccesscriteria":
                    selectedTag = options.GetValueOrDefault("d1");
                    break;
                case "read":
                    if (selectedTag != null && Tags.TryGetValue(selectedTag, out var memory))
                    {
                        var offset = int.Parse(options.GetValueOrDefault("f") ?? "0") * 4;
                        var length = int.Parse(options.GetValueOrDefault("h") ?? "0") * 4;
                        reply($"EPC:{selectedTag},DATA:{memory.PadRight(offset + length, '0').Substring(offset, length)}");
                    }

                    break;
                case "write":
                case "kill":
                    if (selectedTag != null && Tags.ContainsKey(selectedTag))
                    {
                        reply($"EPC:{selectedTag}");
                    }

                    break;
                // These settings get Status:OK and are otherwise ignored, so power, region and
                // trigger settings change no later reply or report, whereas a reader applies them.
                case "protocolconfig" or "setstarttrigger" or "setstoptrigger" or "setreportconfig" or "setuniquereport"
                    or "setantennaconfiguration" or "setqueryparams" or "setregulatory" or "changeconfig":
                    break;
                default:
                    reply("Status:Unknown command");
                    return;
            }
        }

        reply("Status:OK");
    }

    private async Task Inventory(Action<string> report, CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            foreach (var epc in Tags.Keys)
            {
                // RSSI is fixed at -52 for every tag on every pass, and PC holds only the EPC
                // length in words from bit 11 up: 24 hex digits give 6 << 11 = 3000.
                report($"EPC:{epc},PC:{epc.Length / 4 << 11:X4},RSSI:-52");
            }

            await Task.Delay(100, CancellationToken.None);
        }
    }

    /// <summary>".name value words .flag" → name: "value words", flag: "".</summary>
    private static Dictionary<string, string> Options(IEnumerable<string> words)
    {
        var options = new Dictionary<string, string>();
        string? name = null;
        foreach (var word in words)
        {
            if (word.StartsWith('.'))
            {
                options[name = word[1..]] = string.Empty;
            }
            else if (name != null)
            {
                options[name] = (options[name] + " " + word).Trim();
            }
        }

        return options;
    }

    /// <summary>The app's end of a byte link: reads what the reader sent, writes go to the reader.</summary>
    private sealed class LinkStream : Stream
    {
        private readonly Channel<byte[]> received = Channel.CreateUnbounded<byte[]>();
        private byte[] current = [];
        private int position;
        public Action<string> Writer { get; set; } = _ => { };

        public void Deliver(byte[] bytes) => received.Writer.TryWrite(bytes);

        public override int Read(byte[] buffer, int offset, int count) =>
            ReadAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            if (position == current.Length)
            {
                if (!await received.Reader.WaitToReadAsync(cancellationToken) || !received.Reader.TryRead(out current!))
                {
                    return 0;
                }

                position = 0;
            }

            var count = Math.Min(buffer.Length, current.Length - position);
            current.AsMemory(position, count).CopyTo(buffer);
            position += count;
            return count;
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (received.Reader.Completion.IsCompleted)
            {
                throw new IOException("Link closed");
            }

            Writer(Encoding.ASCII.GetString(buffer, offset, count));
        }

        protected override void Dispose(bool disposing)
        {
            received.Writer.TryComplete();
            base.Dispose(disposing);
        }

        public override void Flush()
        {
        }

        public override bool CanRead => true;
        public override bool CanWrite => true;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
