// Stand-in for Android.Hardware.Usb (USB host mode) and Android.App.PendingIntent: the USB manager's list of attached
// devices with its attach/detach broadcasts, the user's answer to an app's permission request, and opening a device.
// The host plugs a device in with UsbManager.Attach; the device's bulk endpoints are one byte stream to the device.
namespace Android.Hardware.Usb
{
    public partial class UsbManager
    {
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";
        private readonly Dictionary<string, UsbDevice> devices = new();
        private readonly HashSet<UsbDevice> permitted = new();

        /// <summary>The attached devices by device name.</summary>
        public IDictionary<string, UsbDevice>? DeviceList
        {
            get
            {
                lock (devices)
                {
                    return new Dictionary<string, UsbDevice>(devices);
                }
            }
        }

        /// <summary>The user's answer in the permission dialog (allow, unless the host says otherwise).</summary>
        public bool UserAllows { get; set; } = true;

        /// <summary>Every device the permission dialog was shown for, in order.</summary>
        public List<UsbDevice> PermissionRequests { get; } = new();

        /// <summary>The host's part: the device is plugged in, and the system broadcasts it.</summary>
        public void Attach(UsbDevice device)
        {
            lock (devices)
            {
                devices[device.DeviceName] = device;
            }

            Broadcast(ActionUsbDeviceAttached, device);
        }

        /// <summary>The host's part: the device is unplugged (its link ends, its permission goes), and the system broadcasts it.</summary>
        public void Detach(UsbDevice device)
        {
            lock (devices)
            {
                devices.Remove(device.DeviceName);
                permitted.Remove(device);
            }

            device.Unplug();
            Broadcast(ActionUsbDeviceDetached, device);
        }

        public bool HasPermission(UsbDevice? device)
        {
            lock (devices)
            {
                return permitted.Contains(device!);
            }
        }

        /// <summary>
        /// Asks the user (unless the app has permission already); the answer is broadcast with the pending intent, with
        /// ExtraDevice and ExtraPermissionGranted.
        /// </summary>
        public void RequestPermission(UsbDevice? device, global::Android.App.PendingIntent? pendingIntent)
        {
            bool granted;
            lock (devices)
            {
                if (!permitted.Contains(device!))
                {
                    PermissionRequests.Add(device!);
                    if (UserAllows)
                    {
                        permitted.Add(device!);
                    }
                }

                granted = permitted.Contains(device!);
            }

            global::Android.App.Application.Context.SendBroadcast(pendingIntent!.Intent.PutExtra(ExtraDevice, device)
                .PutExtra(ExtraPermissionGranted, granted));
        }

        /// <summary>Null without the user's permission, as on Android.</summary>
        public UsbDeviceConnection? OpenDevice(UsbDevice? device) =>
            HasPermission(device) ? new UsbDeviceConnection(device!.Open()) : null;

        private static void Broadcast(string action, UsbDevice device) =>
            global::Android.App.Application.Context.SendBroadcast(new global::Android.Content.Intent(action).PutExtra(ExtraDevice, device));
    }

    public class UsbDevice : Java.Lang.Object, global::Android.OS.IParcelable
    {
        private static int lastDeviceId = 1000;
        private readonly Func<Stream> open;
        private Stream? link;

        /// <param name="open">The host's part: opens a link to the device's side of its bulk endpoints.</param>
        public UsbDevice(int vendorId, int productId, string? serialNumber, string? manufacturerName, string? productName,
            Func<Stream> open)
        {
            (VendorId, ProductId, SerialNumber, ManufacturerName, ProductName) =
                (vendorId, productId, serialNumber, manufacturerName, productName);
            this.open = open;
            DeviceId = Interlocked.Increment(ref lastDeviceId);
            DeviceName = $"/dev/bus/usb/001/{DeviceId % 1000:000}";
        }

        public int VendorId { get; }
        public int ProductId { get; }
        public int DeviceId { get; }
        public string DeviceName { get; }
        public string? SerialNumber { get; }
        public string? ManufacturerName { get; }
        public string? ProductName { get; }

        internal Stream Open() => link = open();

        internal void Unplug() => link?.Dispose();

        public override string ToString() => $"UsbDevice[{DeviceName} {VendorId:X4}:{ProductId:X4} {ProductName}]";
    }

    public class UsbDeviceConnection : Java.Lang.Object
    {
        internal UsbDeviceConnection(Stream stream)
        {
            Stream = stream;
        }

        /// <summary>Stands in for bulk transfers on the device's data endpoints: what is written goes to the device.</summary>
        public Stream Stream { get; }

        public void Close() => Stream.Dispose();
    }
}

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x2000000,
        Immutable = 0x4000000
    }

    /// <summary>An intent the system sends later on the app's behalf.</summary>
    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(global::Android.Content.Intent intent)
        {
            Intent = intent;
        }

        internal global::Android.Content.Intent Intent { get; }

        public static PendingIntent GetBroadcast(global::Android.Content.Context? context, int requestCode,
            global::Android.Content.Intent intent, PendingIntentFlags flags) => new(intent);
    }
}
