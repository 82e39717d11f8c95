// Stand-in for Android.Bluetooth (classic Bluetooth): the adapter, remote devices and RFCOMM sockets. A paired device is
// put in range with BluetoothAdapter.Pair; connecting a socket to one of its service UUIDs opens a stream to the device.
namespace Android.Bluetooth;

public class BluetoothManager : Java.Lang.Object
{
    public BluetoothAdapter? Adapter { get; } = new();
}

public class BluetoothAdapter : Java.Lang.Object
{
    private readonly Dictionary<string, BluetoothDevice> devices = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The host's part: a device with this address and name is paired and in range; connect opens a stream to its side of
    /// the RFCOMM link for a service UUID, or gives null when it offers no such service.
    /// </summary>
    public BluetoothDevice Pair(string address, string name, Func<string, Stream?> connect)
    {
        lock (devices)
        {
            return devices[address] = new BluetoothDevice(address, name, connect);
        }
    }

    /// <summary>Any address gives a device object; one that is not in range offers no service.</summary>
    public BluetoothDevice? GetRemoteDevice(string? address)
    {
        lock (devices)
        {
            return devices.TryGetValue(address!, out var device) ? device : new BluetoothDevice(address!, null, _ => null);
        }
    }
}

public class BluetoothDevice : Java.Lang.Object
{
    public const string ActionFound = "android.bluetooth.device.action.FOUND";
    private readonly Func<string, Stream?> connect;

    internal BluetoothDevice(string address, string? name, Func<string, Stream?> connect)
    {
        Address = address;
        Name = name;
        this.connect = connect;
    }

    public string? Address { get; }
    public string? Name { get; }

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
