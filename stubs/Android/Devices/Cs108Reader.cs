// Stand-in for a CSL CS108 handheld RFID and barcode reader in Bluetooth LE range: it advertises CSL's service on the
// stand-in radio, and the CSL library stand-in drives it through its GATT server (the GATT wire protocol itself is not
// rebuilt; the library calls these members). While connected it reports its battery voltage every second, ranges the
// tags in its field while inventory runs, scans the label in view, and reports trigger presses.
using Android.Bluetooth;

namespace Android.Devices;

public sealed class Cs108Reader
{
    public static readonly Guid Service = new("00009800-0000-1000-8000-00805F9B34FB");
    private readonly object gate = new();
    private CancellationTokenSource? link;
    private CancellationTokenSource? inventory;
    private CancellationTokenSource? scan;

    public Cs108Reader(string address, string name = "CS108ReaderA1B2C3")
    {
        (Address, Name) = (address, name);
    }

    public string Address { get; }
    public string Name { get; }
    public bool Connected => link != null;

    /// <summary>Tags in the field: EPC (hex), PC word, RSSI in dBm.</summary>
    public List<(string Epc, ushort Pc, int Rssi)> TagsInField { get; } = new();
    public string? LabelInView { get; set; }
    public int VoltageMillivolts { get; set; } = 4000;

    /// <summary>The inventory settings last sent: power in 0.1 dBm, session, target, whether A/B toggle is on.</summary>
    public (int Power, string Session, string Target, bool Toggle) Inventory { get; private set; }

    public event Action<bool>? KeyChanged;
    public event Action<int>? VoltageReported;
    public event Action<string, ushort, int>? TagRanged;

    /// <summary>The decoded label, or null when the scan ended without one.</summary>
    public event Action<string?>? BarcodeScanned;

    private static BluetoothAdapter Radio =>
        ((BluetoothManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.BluetoothService)!).Adapter!;

    /// <summary>Switched on: it advertises in range.</summary>
    public void PowerOn() => Radio.Advertise(Address, Name, Service, this);

    /// <summary>Switched off (or out of range): it stops advertising and drops the link.</summary>
    public void PowerOff()
    {
        Radio.Advertise(Address, Name, Service, null);
        Disconnect();
    }

    public bool Connect()
    {
        if (Radio.Advertising().All(d => d.Address != Address))
        {
            return false;
        }

        lock (gate)
        {
            link?.Cancel();
            link = new CancellationTokenSource();
            _ = ReportVoltage(link.Token);
        }

        return true;
    }

    public void Disconnect()
    {
        lock (gate)
        {
            link?.Cancel();
            inventory?.Cancel();
            scan?.Cancel();
            (link, inventory, scan) = (null, null, null);
        }
    }

    public void PressTrigger(bool down)
    {
        if (Connected) KeyChanged?.Invoke(down);
    }

    public void StartInventory(int power, string session, string target, bool toggle)
    {
        lock (gate)
        {
            if (link == null) return;
            Inventory = (power, session, target, toggle);
            inventory?.Cancel();
            inventory = CancellationTokenSource.CreateLinkedTokenSource(link.Token);
            _ = Range(inventory.Token);
        }
    }

    public void StopInventory()
    {
        lock (gate) inventory?.Cancel();
    }

    /// <summary>Scans for up to a second; the label in view is decoded at once.</summary>
    public void StartBarcode()
    {
        lock (gate)
        {
            if (link == null) return;
            scan?.Cancel();
            scan = CancellationTokenSource.CreateLinkedTokenSource(link.Token);
            _ = Scan(scan.Token);
        }
    }

    public void StopBarcode()
    {
        lock (gate) scan?.Cancel();
    }

    private async Task ReportVoltage(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            VoltageReported?.Invoke(VoltageMillivolts);
            await Task.Delay(1000, token).ContinueWith(_ => { });
        }
    }

    private async Task Range(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            List<(string Epc, ushort Pc, int Rssi)> tags;
            lock (TagsInField) tags = TagsInField.ToList();
            foreach (var tag in tags)
            {
                TagRanged?.Invoke(tag.Epc, tag.Pc, tag.Rssi);
            }

            await Task.Delay(100, token).ContinueWith(_ => { });
        }
    }

    private async Task Scan(CancellationToken token)
    {
        for (var waited = 0; waited < 1000 && !token.IsCancellationRequested; waited += 50)
        {
            if (LabelInView is { } label)
            {
                BarcodeScanned?.Invoke(label);
                return;
            }

            await Task.Delay(50, token).ContinueWith(_ => { });
        }

        if (!token.IsCancellationRequested) BarcodeScanned?.Invoke(null);
    }
}
