// Stand-in for the Android USB serial driver library (UsbSerialForAndroid, Hoho.Android.UsbSerial): probing attached
// devices against a table of (vendor, product) → driver, the CDC ACM driver with its one port, the permission request
// and the serial I/O manager that pushes received bytes. Line settings are kept but have no effect on the stand-in link.
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Hoho.Android.UsbSerial.Driver;

namespace Hoho.Android.UsbSerial.Driver
{
    /// <summary>
    /// FindAllDrivers builds a driver for each attached device that the ProbeTable names, and that
    /// driver's port reads and writes the opened UsbDeviceConnection's stream.
    /// SerialInputOutputManager.Open must run before any read. After that, its background loop
    /// raises DataReceived for each chunk until Close is called or a failure raises ErrorReceived.
    /// </summary>
    public enum StopBits
    {
        /// <summary>
        /// This is the only stop-bit value in this stub; the library's StopBits also has
        /// OnePointFive and Two.
        /// </summary>
        One = 1
    }

    public enum Parity
    {
        /// <summary>
        /// Only None is defined here; the library's Parity also has Odd, Even, Mark and Space.
        /// </summary>
        None = 0
    }

    public interface IUsbSerialDriver
    {
        UsbDevice Device { get; }
        List<UsbSerialPort> Ports { get; }
    }

    public class ProbeTable
    {
        private readonly Dictionary<(int VendorId, int ProductId), Type> products = new();

        public void AddProduct(int vendorId, int productId, Type driverClass) => products[(vendorId, productId)] = driverClass;

        internal Type? FindDriver(UsbDevice device) => products.GetValueOrDefault((device.VendorId, device.ProductId));
    }

    public class UsbSerialProber(ProbeTable probeTable)
    {
        /// <summary>A new table with the library's stock chips (none of which the stand-in host has).</summary>
        public static ProbeTable DefaultProbeTable => new();

        /// <summary>A driver for each attached device the table knows.</summary>
        public List<IUsbSerialDriver> FindAllDrivers(UsbManager usbManager) =>
            usbManager.DeviceList!.Values
                .Select(device => (device, driver: probeTable.FindDriver(device)))
                .Where(found => found.driver != null)
                .Select(found => (IUsbSerialDriver)Activator.CreateInstance(found.driver!, found.device)!)
                .ToList();
    }

    public class CdcAcmSerialDriver : IUsbSerialDriver
    {
        public CdcAcmSerialDriver(UsbDevice device)
        {
            Device = device;
            Ports = [new UsbSerialPort(this)];
        }

        public UsbDevice Device { get; }
        public List<UsbSerialPort> Ports { get; }
    }

    public class UsbSerialPort(IUsbSerialDriver driver)
    {
        private UsbDeviceConnection? connection;

        public IUsbSerialDriver Driver { get; } = driver;

        public void Open(UsbDeviceConnection usbDeviceConnection) => connection = usbDeviceConnection;

        public void SetParameters(int baudRate, int dataBits, StopBits stopBits, Parity parity)
        {
        }

        /// <summary>Waits for bytes; 0 at the end of the link.</summary>
        public int Read(byte[] dest, int timeoutMillis) => Link.Read(dest, 0, dest.Length);

        public int Write(byte[] src, int timeoutMillis)
        {
            Link.Write(src, 0, src.Length);
            Link.Flush();
            return src.Length;
        }

        public void Close()
        {
            connection?.Close();
            connection = null;
        }

        private Stream Link => connection?.Stream ?? throw new IOException("Connection closed");
    }
}

namespace Hoho.Android.UsbSerial.Extensions
{
    public static class UsbManagerExtensions
    {
        private const string ActionUsbPermission = "hoho.android.usbserial.USB_PERMISSION";

        /// <summary>Asks the user for permission to open the device; true when granted.</summary>
        public static async Task<bool> RequestPermissionAsync(this UsbManager manager, UsbDevice device, Context context)
        {
            var receiver = new PermissionReceiver();
            context.RegisterReceiver(receiver, new IntentFilter(ActionUsbPermission), ReceiverFlags.NotExported);
            manager.RequestPermission(device,
                PendingIntent.GetBroadcast(context, 0, new Intent(ActionUsbPermission), PendingIntentFlags.Mutable));
            var granted = await receiver.Answer.Task;
            context.UnregisterReceiver(receiver);
            return granted;
        }

        private sealed class PermissionReceiver : BroadcastReceiver
        {
            public TaskCompletionSource<bool> Answer { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

            public override void OnReceive(Context context, Intent intent) =>
                Answer.TrySetResult(intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false));
        }
    }
}

namespace Hoho.Android.UsbSerial.Util
{
    public class SerialDataReceivedArgs(byte[] data) : EventArgs
    {
        public byte[] Data { get; } = data;
    }

    /// <summary>Opens the port and reads it on a background task, raising DataReceived for each chunk.</summary>
    public class SerialInputOutputManager(UsbSerialPort port) : IDisposable
    {
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public Parity Parity { get; set; }
        public bool IsOpen { get; private set; }

        public event EventHandler<SerialDataReceivedArgs>? DataReceived;
        public event EventHandler<UnhandledExceptionEventArgs>? ErrorReceived;

        public void Open(UsbManager usbManager, int readBufferSize = 4096)
        {
            var connection = usbManager.OpenDevice(port.Driver.Device) ?? throw new IOException("Failed to open device");
            port.Open(connection);
            port.SetParameters(BaudRate, DataBits, StopBits, Parity);
            IsOpen = true;
            Task.Run(() => ReadLoop(readBufferSize));
        }

        private void ReadLoop(int readBufferSize)
        {
            var buffer = new byte[readBufferSize];
            try
            {
                while (IsOpen)
                {
                    var read = port.Read(buffer, 0);
                    if (read == 0)
                    {
                        throw new IOException("USB device gone");
                    }

                    DataReceived?.Invoke(this, new SerialDataReceivedArgs(buffer[..read]));
                }
            }
            catch (Exception e) when (IsOpen)
            {
                IsOpen = false;
                ErrorReceived?.Invoke(this, new UnhandledExceptionEventArgs(e, false));
            }
            catch (Exception)
            {
                // closed by the app
            }
        }

        public void Close()
        {
            IsOpen = false;
            port.Close();
        }

        public void Dispose() => Close();
    }
}
