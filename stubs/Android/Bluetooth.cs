// Stand-in for Android.Bluetooth: the adapter, remote devices and RFCOMM sockets (classic Bluetooth), and the radio's
// view of Bluetooth LE devices advertising in range. A paired device is put in range with BluetoothAdapter.Pair;
// connecting a socket to one of its service UUIDs opens a stream to the device. BluetoothAdapter.Advertise puts an LE
// device in range (the Plugin.BLE stand-in scans for it).
namespace Android.Bluetooth;

public class BluetoothManager : Java.Lang.Object
{
    public BluetoothAdapter? Adapter { get; } = new();
}

public class BluetoothAdapter : Java.Lang.Object
{
    public const string SerialPortUuid = "00001101-0000-1000-8000-00805f9b34fb";
    private readonly Dictionary<string, BluetoothDevice> devices = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, BluetoothDevice> advertising = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The host's part: whether the user has switched Bluetooth on.</summary>
    public bool IsEnabled { get; set; } = true;

    public ICollection<BluetoothDevice>? BondedDevices
    {
        get
        {
            lock (devices)
            {
                return devices.Values.ToList();
            }
        }
    }

    /// <summary>
    /// The host's part: a device with this address and name is paired and in range; connect opens a stream to its side of
    /// the RFCOMM link for a service UUID, or gives null when it offers no such service. uuids are the services its SDP
    /// record lists (the serial port profile when not given).
    /// </summary>
    public BluetoothDevice Pair(string address, string name, Func<string, Stream?> connect, params string[] uuids)
    {
        lock (devices)
        {
            return devices[address] = new BluetoothDevice(address, name, connect, uuids.Length == 0 ? [SerialPortUuid] : uuids);
        }
    }

    /// <summary>The host's part: the user removes the pairing.</summary>
    public void Unpair(string address)
    {
        lock (devices)
        {
            devices.Remove(address);
        }
    }

    /// <summary>
    /// The host's part: an LE device with this address and name advertises the service in range; gatt is the device
    /// itself, reached when a client connects to its GATT server (null: stops advertising).
    /// </summary>
    public void Advertise(string address, string name, Guid service, object? gatt)
    {
        lock (advertising)
        {
            if (gatt == null)
            {
                advertising.Remove(address);
                return;
            }

            advertising[address] = new BluetoothDevice(address, name, _ => null, []) { Type = BluetoothDeviceType.Le, Service = service, Gatt = gatt };
        }
    }

    /// <summary>What an LE scan hears now: the devices advertising in range.</summary>
    public List<BluetoothDevice> Advertising()
    {
        lock (advertising)
        {
            return advertising.Values.ToList();
        }
    }

    /// <summary>Any address gives a device object; one that is not in range offers no service.</summary>
    public BluetoothDevice? GetRemoteDevice(string? address)
    {
        lock (devices)
        {
            return devices.TryGetValue(address!, out var device) ? device : new BluetoothDevice(address!, null, _ => null, []);
        }
    }
}

public enum BluetoothDeviceType
{
    Unknown = 0,
    Classic = 1,
    Le = 2,
    Dual = 3
}

public enum Bond
{
    None = 10,
    Bonding = 11,
    Bonded = 12
}

public class BluetoothDevice : Java.Lang.Object
{
    public const string ActionFound = "android.bluetooth.device.action.FOUND";
    private readonly Func<string, Stream?> connect;
    private readonly string[] uuids;

    internal BluetoothDevice(string address, string? name, Func<string, Stream?> connect, string[] uuids)
    {
        Address = address;
        Name = name;
        this.connect = connect;
        this.uuids = uuids;
    }

    public string? Address { get; }
    public string? Name { get; }
    public BluetoothDeviceType Type { get; internal init; } = BluetoothDeviceType.Classic;
    public Bond BondState => uuids.Length > 0 ? Bond.Bonded : Bond.None;

    /// <summary>The LE service it advertises, and the device behind its GATT server (host side, for the BLE stand-ins).</summary>
    public Guid Service { get; internal init; }
    public object? Gatt { get; internal init; }

    /// <summary>The service UUIDs from the device's SDP record (cached at pairing); null when none are known.</summary>
    public Android.OS.ParcelUuid[]? GetUuids() =>
        uuids.Length == 0 ? null : uuids.Select(u => new Android.OS.ParcelUuid(Java.Util.UUID.FromString(u))).ToArray();

    public BluetoothSocket? CreateRfcommSocketToServiceRecord(Java.Util.UUID? uuid) => new(() => connect(uuid!.ToString()));
}

public class BluetoothSocket : Java.Lang.Object
{
    private readonly Func<Stream?> connect;
    private Stream? stream;

    internal BluetoothSocket(Func<Stream?> connect)
    {
        this.connect = connect;
    }

    public bool IsConnected => stream != null;
    public Stream? InputStream => stream;
    public Stream? OutputStream => stream;

    /// <summary>Fails as Android does when the device is out of range or offers no such service.</summary>
    public Task ConnectAsync() => Task.Run(() =>
    {
        stream = connect() ?? throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
    });

    public void Close()
    {
        stream?.Close();
        stream = null;
    }

    protected override void Dispose(bool disposing) => Close();
}
