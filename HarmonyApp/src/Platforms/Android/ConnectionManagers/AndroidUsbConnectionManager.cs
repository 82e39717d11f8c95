/*
 * Reports USB RFID readers that have a vendor mapping. ListPeripheralGroups enumerates the devices
 * attached now. While Run is active, the class also listens as a broadcast receiver for attach and
 * detach intents and raises OnAttached or OnDetached. UsbDeviceToPeripheralGroup maps vendor and
 * product IDs to a service type, a display name and a cleaned serial number. ProbeUsbDevices
 * registers the Zebra IDs with the usb-serial prober so a matching serial port can be found.
 * Listing requires that port, while intent handling does no probing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using Hoho.Android.UsbSerial.Driver;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using Boolean = Java.Lang.Boolean;
using Byte = Java.Lang.Byte;
using Exception = System.Exception;
using Serilog;
using Debug = System.Diagnostics.Debug;
using HarmonyApp.Peripherals.ZebraHandheld;
using HarmonyApp.Platforms.Android.Transport;
using Java.Lang;
using Java.Nio;
using Math = System.Math;

namespace HarmonyApp.Platforms.Android.ConnectionManagers;

public class AndroidUsbConnectionManager : BroadcastReceiver, IConnectionManager, IDisposable
{
    private readonly UsbManager usbManager;
    private static readonly ILogger Log = Serilog.Log.ForContext<AndroidUsbConnectionManager>();

    public AndroidUsbConnectionManager()
    {
        usbManager = (UsbManager)Application.Context.GetSystemService(Context.UsbService)!;
    }

    public event Action<PeripheralGroup>? OnDetached;

    public event Action<PeripheralGroup>? OnAttached;

    public async Task Run(CancellationToken cancellationToken)
    {
        Log.Information("Running AndroidUsbConnectionManager...");

        // NotExported stops other apps from sending intents to this receiver, while system USB
        // broadcasts still arrive. Both filters share this instance, so the single
        // UnregisterReceiver after the loop removes both.
        Application.Context.RegisterReceiver(this, new IntentFilter(UsbManager.ActionUsbDeviceDetached)!, ReceiverFlags.NotExported);
        Application.Context.RegisterReceiver(this, new IntentFilter(UsbManager.ActionUsbDeviceAttached)!, ReceiverFlags.NotExported);


        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // ignored, exit loop
            }
        }

        Log.Information("Stopping AndroidUsbConnectionManager...");
        Application.Context.UnregisterReceiver(this);

        Log.Information("AndroidUsbConnectionManager stopped");
    }

    /// <summary>
    /// Each attached device must pass TryRegisterDevice, so a device with a vendor mapping but no
    /// matching serial port is left out.
    /// </summary>
    public List<PeripheralGroup> ListPeripheralGroups()
    {
        var res = new List<PeripheralGroup>();
        var devices = usbManager.DeviceList;
        if (devices == null)
        {
            Log.Error("DeviceList is null");
            return res;
        }
        foreach (var device in devices.Values)
        {
            Log.Information("Currently connected device: {DeviceInformation}", GetUsbDeviceInformation(device));
            var peripheralGroup = TryRegisterDevice(device);
            if (peripheralGroup != null)
                res.Add(peripheralGroup);
        }

        return res;
    }

    public void ArrangePermission(MainPage mainPage)
    {
    }

    /// <summary>
    /// Adds the Zebra vendor and product pairs to the default probe table with the CDC-ACM driver
    /// so FindAllDrivers recognises them, then flattens every driver's ports into one list.
    /// </summary>
    public static List<UsbSerialPort> ProbeUsbDevices(UsbManager usbManager)
    {
        var probeTable = UsbSerialProber.DefaultProbeTable;
        probeTable.AddProduct((int)VendorId.Zebra, (int)ProductId.ZebraRfd40, typeof(CdcAcmSerialDriver));
        probeTable.AddProduct((int)VendorId.Zebra, (int)ProductId.ZebraUnknown1, typeof(CdcAcmSerialDriver));
        probeTable.AddProduct((int)VendorId.Zebra, (int)ProductId.ZebraUnknown2, typeof(CdcAcmSerialDriver));
        var prober = new UsbSerialProber(probeTable);
        var drivers = prober.FindAllDrivers(usbManager);

        var serialPorts = new List<UsbSerialPort>();
        foreach (var driver in drivers)
        {
            var ports = driver.Ports;
            foreach (var port in ports)
            {
                var vendorId = port.Driver.Device.VendorId;
                var productId = port.Driver.Device.ProductId;
                Log.Information("Driver found for vendorId {VendorId}, productId {ProductId}", vendorId, productId);

                serialPorts.Add(port);
            }
        }

        return serialPorts;
    }

    /// <summary>
    /// An unmapped vendor returns null, while an unknown Zebra product still yields a group with a
    /// null name. Example: vendor 0x05E0 with product 0x1381 gives the handheld service and "Zebra
    /// RFD40", and vendor 0x1234 gives null. Any int casts to these enums, and the default switch
    /// arms catch the unlisted values.
    /// </summary>
    private static PeripheralGroup? UsbDeviceToPeripheralGroup(UsbDevice usbDevice)
    {
        var vendorId = (VendorId)usbDevice.VendorId;
        var productId = (ProductId)usbDevice.ProductId;

        var type = vendorId switch
        {
            VendorId.Zebra => typeof(ZebraHandheldPeripheralService),
            _ => null
        };

        var name = vendorId switch
        {
            VendorId.Zebra => productId switch
            {
                ProductId.ZebraRfd40 => "Zebra RFD40",
                ProductId.ZebraUnknown1 => "Zebra Unknown 1",
                ProductId.ZebraUnknown2 => "Zebra Unknown 2",
                _ => null
            },
            _ => null
        };

        if (type == null)
            return null;
        // Example: "S/N:1234" becomes "1234". A null serial number stays null and is passed on as
        // the identifier.
        var serialNumber = usbDevice.SerialNumber?.Replace("S/N:", "").Replace("XXXXXXXXXXXXXXXXXX:E", "");
        return new PeripheralGroup(name, serialNumber, 200, PeripheralConnectionTypeEnum.Usb)
        {
            Peripherals = new List<Peripheral>()
            {
                new()
                {
                    PeripheralType = type,
                    TransportParameters = new AndroidUsbTransportParameters
                    {
                        DeviceId = usbDevice.DeviceId
                    }
                }
            }
        };
    }

    private PeripheralGroup? TryRegisterDevice(UsbDevice usbDevice)
    {
        var peripheralGroup = UsbDeviceToPeripheralGroup(usbDevice);
        if (peripheralGroup != null)
        {
            Log.Information("Adding peripheral group {PeripheralGroup} for usb device {ProductName}", peripheralGroup, usbDevice.ProductName);
            var serialPorts = ProbeUsbDevices(usbManager);
            // The match uses the raw, uncleaned serial number. With no matching port, the method
            // returns null without logging.
            var port = serialPorts.FirstOrDefault(u => u.Driver.Device.SerialNumber == usbDevice.SerialNumber);
            if (port == null)
                return null;
            Log.Information("Driver found for device {DeviceInformation}", GetUsbDeviceInformation(usbDevice));
            return peripheralGroup;
        }

        Log.Information("No driver found for usb device {ProductName}", usbDevice.ProductName);
        return null;
    }

    private string GetUsbDeviceInformation(UsbDevice device)
    {
        // Example: the RFD40 IDs print as "(1504 4993)" because the ints are formatted in decimal.
        return $"{device.ManufacturerName} {device.ProductName} ({device.VendorId} {device.ProductId})";
    }

    public override void OnReceive(Context? context, Intent? intent)
    {
        Log.Information("Received Android intent with action {Action}", intent!.Action);

        if (intent.Action == null || !intent.Action.StartsWith("android.hardware.usb.action"))
            return;


        UsbDevice usbDevice;
        // API 33 added the typed GetParcelableExtra overload; older levels use the untyped one and
        // a cast.
        if ((int)global::Android.OS.Build.VERSION.SdkInt > 32)
            usbDevice = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice, Java.Lang.Class.FromType(typeof(UsbDevice)))!;
        else
            usbDevice = (intent.GetParcelableExtra(UsbManager.ExtraDevice) as UsbDevice)!;

        if (intent.Action == UsbManager.ActionUsbDeviceDetached)
        {
            // The group is rebuilt from the intent's device, not looked up, so detach subscribers
            // receive a new object, or null for a device with no vendor mapping.
            var peripheralGroup = UsbDeviceToPeripheralGroup(usbDevice);
            Log.Information("USB device detached: {PeripheralGroup}", peripheralGroup);
            try
            {
                OnDetached?.Invoke(peripheralGroup);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error in invoking OnDetached");
            }
        }

        if (intent.Action == UsbManager.ActionUsbDeviceAttached)
        {
            // No serial-port probe runs here, unlike in ListPeripheralGroups, so every device with
            // a vendor mapping is announced, and a device without one is announced as null.
            var peripheralGroup = UsbDeviceToPeripheralGroup(usbDevice);
            Log.Information("USB device attached: {PeripheralGroup}", peripheralGroup);
            try
            {
                OnAttached?.Invoke(peripheralGroup);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error in invoking OnAttached");
            }
        }
    }

    /// <summary>
    /// A new product needs an entry here, in the probe table and in the name switch.
    /// </summary>
    private enum VendorId
    {
        Zebra = 0x05E0
    }

    private enum ProductId
    {
        ZebraRfd40 = 0x1381,
        ZebraUnknown1 = 0x1900,
        ZebraUnknown2 = 0x1200
    }
}
