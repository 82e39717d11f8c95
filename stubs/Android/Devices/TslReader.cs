// Stand-in for a TSL handheld UHF RFID reader with barcode scanner (1128/2128 series) paired over classic Bluetooth: it
// offers the serial port profile and speaks TSL's ASCII 2 protocol on it. Commands are lines ".xx -switch value";
// each reply starts "CS: <command>" and ends "OK:" or "ER: nnn". Switch values persist until .fd; "-n" only stores
// them. Trigger presses are reported unsolicited as "SW: single" / "SW: off" while no switch action is bound.
using System.Text;
using Android.Bluetooth;

namespace Android.Devices;

public sealed class TslReader
{
    private readonly object writeLock = new();
    private BluetoothLink? link;

    public TslReader(string address, string name = "1128-ABC")
    {
        (Address, Name) = (address, name);
    }

    public string Address { get; }
    public string Name { get; }
    public string Region { get; set; } = "eu";
    public int BatteryLevel { get; set; } = 85;
    public bool Charging { get; set; }
    public bool SwitchedOn { get; private set; } = true;

    /// <summary>Tags in the field: EPC (hex), PC word, RSSI in dBm.</summary>
    public List<(string Epc, ushort Pc, int Rssi)> TagsInField { get; } = new();
    public string? LabelInView { get; set; }

    /// <summary>The stored switch values per command, e.g. Stored[".iv"]["-o"] == "29".</summary>
    public Dictionary<string, Dictionary<string, string>> Stored { get; } = new();

    /// <summary>Every command line received, oldest first.</summary>
    public List<string> Received { get; } = new();

    public bool Connected => link?.IsOpen == true;

    private static BluetoothAdapter Radio =>
        ((BluetoothManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.BluetoothService)!).Adapter!;

    /// <summary>The user pairs the reader with the phone.</summary>
    public void Pair() => Radio.Pair(Address, Name, uuid => SwitchedOn && uuid == BluetoothAdapter.SerialPortUuid ? Open() : null);

    public void Unpair()
    {
        Radio.Unpair(Address);
        link?.Close();
    }

    /// <summary>Switched off (the link drops, connects fail) or on again.</summary>
    public void Switch(bool on)
    {
        SwitchedOn = on;
        if (!on) link?.Close();
    }

    public void PressTrigger(bool down)
    {
        if (Stored.GetValueOrDefault(".sa")?.GetValueOrDefault("-1") is null or "off")
        {
            Send(down ? "SW: single" : "SW: off");
        }
    }

    private Stream Open()
    {
        link?.Close();
        var opened = new BluetoothLink();
        link = opened;
        _ = Serve(opened);
        return opened.AppSide;
    }

    private async Task Serve(BluetoothLink opened)
    {
        using var reader = new StreamReader(opened.DeviceSide, Encoding.ASCII);
        try
        {
            while (await reader.ReadLineAsync() is { } line)
            {
                if (line.Length == 0) continue;
                lock (Received) Received.Add(line);
                await Execute(line);
            }
        }
        catch (IOException)
        {
        }
    }

    private async Task Execute(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var command = words[0];
        var switches = new Dictionary<string, string>();
        for (var i = 1; i < words.Length; i++)
        {
            var hasValue = i + 1 < words.Length && !words[i + 1].StartsWith('-');
            switches[words[i]] = hasValue ? words[++i] : string.Empty;
        }

        var takeNoAction = switches.Remove("-n");
        if (command != ".fd")
        {
            var stored = Stored.TryGetValue(command, out var s) ? s : Stored[command] = new();
            foreach (var (key, value) in switches) stored[key] = value;
        }

        var reply = new List<string> { $"CS: {line}" };
        switch (command)
        {
            case ".fd":
                Stored.Clear();
                break;
            case ".vr":
                reply.AddRange(["MF: TSL", $"US: {Name}", "PV: 2.6", "FW: 2.6.11", "HW: 5.0"]);
                break;
            case ".bl":
                reply.AddRange([$"BP: {BatteryLevel}%", $"CH: {(Charging ? "charging" : "off")}"]);
                break;
            case ".sr":
                reply.Add($"RG: {Region}");
                break;
            case ".tm" or ".sa" or ".al":
                break;
            case ".iv" when !takeNoAction:
                reply.AddRange(InventoryRound(Stored[".iv"]));
                await Task.Delay(50);
                break;
            case ".iv":
                break;
            case ".bc":
                var label = await Scan(int.Parse(switches.GetValueOrDefault("-t", "5")));
                if (label == null)
                {
                    Send([.. reply, "ER: 006"]);
                    return;
                }

                reply.Add($"BC: {label}");
                if (Stored[".bc"].GetValueOrDefault("-dt") == "on") reply.Add($"DT: {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss}");
                break;
            default:
                Send([.. reply, "ER: 001"]);
                return;
        }

        Send([.. reply, "OK:"]);
    }

    private IEnumerable<string> InventoryRound(Dictionary<string, string> settings)
    {
        List<(string Epc, ushort Pc, int Rssi)> tags;
        lock (TagsInField) tags = TagsInField.ToList();
        foreach (var tag in tags)
        {
            if (settings.GetValueOrDefault("-p") == "on") yield return $"PC: {tag.Pc:X4}";
            yield return $"EP: {tag.Epc}";
            if (settings.GetValueOrDefault("-r") == "on") yield return $"RI: {tag.Rssi}";
        }
    }

    /// <summary>The scan engine decodes a label put in view within the scan time; null when it times out.</summary>
    private async Task<string?> Scan(int seconds)
    {
        for (var waited = 0; waited < seconds * 1000; waited += 50)
        {
            if (LabelInView is { } label) return label;
            await Task.Delay(50);
        }

        return null;
    }

    private void Send(params string[] lines)
    {
        lock (writeLock)
        {
            if (link is not { IsOpen: true } open) return;
            var bytes = Encoding.ASCII.GetBytes(string.Concat(lines.Select(l => l + "\r\n")));
            try
            {
                open.DeviceSide.Write(bytes, 0, bytes.Length);
            }
            catch (IOException)
            {
            }
        }
    }
}
