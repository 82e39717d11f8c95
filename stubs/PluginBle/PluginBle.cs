// Stand-in for Plugin.BLE: CrossBluetoothLE.Current.Adapter scans the Android radio (the stand-in BluetoothAdapter's LE
// devices in range) for the requested services, reports each as DeviceDiscovered, and connects to discovered devices.
// Only the members the app's BLE connection manager and the CSL library stand-in call.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        private static readonly Lazy<IBluetoothLE> Implementation = new(() => new BleImplementation());
        public static IBluetoothLE Current => Implementation.Value;
    }

    internal sealed class BleImplementation : IBluetoothLE
    {
        public IAdapter Adapter { get; } = new Android.Adapter();
    }
}

namespace Plugin.BLE.Abstractions
{
    public class ScanFilterOptions
    {
        public Guid[]? ServiceUuids { get; set; }
    }

    public class ConnectParameters(bool autoConnect = false, bool forceBleTransport = false)
    {
        public bool AutoConnect { get; } = autoConnect;
        public bool ForceBleTransport { get; } = forceBleTransport;
    }

    public class DeviceConnectionException(Guid deviceId, string deviceName, string message) : Exception(message)
    {
        public Guid DeviceId { get; } = deviceId;
        public string DeviceName { get; } = deviceName;
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum ScanMode
    {
        Passive,
        LowPower,
        Balanced,
        LowLatency
    }

    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IAdapter
    {
        bool IsScanning { get; }
        int ScanTimeout { get; set; }
        ScanMode ScanMode { get; set; }
        IReadOnlyList<IDevice> DiscoveredDevices { get; }
        IReadOnlyList<IDevice> ConnectedDevices { get; }
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        Task StartScanningForDevicesAsync(ScanFilterOptions? scanFilterOptions = null, CancellationToken cancellationToken = default);
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default!, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; init; } = null!;
    }
}

namespace Plugin.BLE.Android
{
    using global::Android.Bluetooth;

    /// <summary>An LE device the Android radio heard; its Id is derived from the MAC address, as Plugin.BLE does.</summary>
    public class Device : IDevice
    {
        internal Device(BluetoothDevice bluetoothDevice)
        {
            BluetoothDevice = bluetoothDevice;
            var mac = Convert.FromHexString(bluetoothDevice.Address!.Replace(":", ""));
            var id = new byte[16];
            mac.CopyTo(id, 10);
            Id = new Guid(id);
        }

        public BluetoothDevice BluetoothDevice { get; }
        public Guid Id { get; }
        public string Name => BluetoothDevice.Name!;
    }

    internal sealed class Adapter : IAdapter
    {
        private readonly List<IDevice> discovered = new();
        private readonly List<IDevice> connected = new();

        public bool IsScanning { get; private set; }
        public int ScanTimeout { get; set; } = 10000;
        /// <summary>
        /// This is only stored: the scan loop never reads it, while Plugin.BLE passes it to the
        /// Android scanner as the scan mode.
        /// </summary>
        public ScanMode ScanMode { get; set; }
        public event EventHandler<DeviceEventArgs>? DeviceDiscovered;

        public IReadOnlyList<IDevice> DiscoveredDevices
        {
            get
            {
                lock (discovered) return discovered.ToList();
            }
        }

        public IReadOnlyList<IDevice> ConnectedDevices
        {
            get
            {
                lock (connected) return connected.ToList();
            }
        }

        private static BluetoothAdapter Radio =>
            ((BluetoothManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.BluetoothService)!).Adapter!;

        /// <summary>Listens for ScanTimeout ms; each advertiser of a requested service is reported once per scan.</summary>
        public async Task StartScanningForDevicesAsync(ScanFilterOptions? scanFilterOptions = null, CancellationToken cancellationToken = default)
        {
            IsScanning = true;
            lock (discovered) discovered.Clear();
            try
            {
                var until = DateTime.UtcNow.AddMilliseconds(ScanTimeout);
                var heard = new HashSet<string>();
                while (DateTime.UtcNow < until)
                {
                    foreach (var advertiser in Radio.Advertising().Where(a =>
                                 scanFilterOptions?.ServiceUuids is not { Length: > 0 } services || services.Contains(a.Service)))
                    {
                        if (!heard.Add(advertiser.Address!)) continue;
                        var device = new Device(advertiser);
                        lock (discovered) discovered.Add(device);
                        DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                    }

                    await Task.Delay(100, cancellationToken);
                }
            }
            finally
            {
                IsScanning = false;
            }
        }

        /// <summary>Fails as Plugin.BLE does when the device no longer advertises (out of range).</summary>
        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default!, CancellationToken cancellationToken = default)
        {
            // No GATT link is opened and connectParameters is ignored. The device is only checked
            // against the current advertisers and then listed, whereas Plugin.BLE opens a GATT
            // connection.
            cancellationToken.ThrowIfCancellationRequested();
            var address = ((Device)device).BluetoothDevice.Address;
            if (Radio.Advertising().All(a => a.Address != address))
            {
                throw new DeviceConnectionException(device.Id, device.Name, "Connection failed: GATT error 133");
            }

            lock (connected)
            {
                connected.RemoveAll(d => d.Id == device.Id);
                connected.Add(device);
            }

            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            // This only drops the device from the list, whereas Plugin.BLE also closes its GATT
            // connection.
            lock (connected) connected.RemoveAll(d => d.Id == device.Id);
            return Task.CompletedTask;
        }
    }
}
