/*
 * Turns Bluetooth devices already bonded to the phone into peripheral groups for supported Zebra
 * and TSL RFID readers, and announces each new one through OnAttached. The constructor picks the
 * single Android permission to check, and EnsurePermissions asks the user for it. Run polls every
 * five seconds until that permission is granted and the adapter is on, then walks the bonded
 * devices once and returns. BluetoothDeviceToPeripheralGroup filters devices by SerialUuid and by
 * model substrings in the device name, then builds the vendor-specific group. Found groups collect
 * in a list that ListPeripheralGroups returns directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using HarmonyApp.Peripherals.Tsl;
using HarmonyApp.Peripherals.ZebraHandheld;
using HarmonyApp.Peripherals.ZebraScannerSsi;
using HarmonyApp.Platforms.Android.Transport;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using Microsoft.Maui.ApplicationModel;
using Permission = Android.Content.PM.Permission;
using Serilog;
using Debug = System.Diagnostics.Debug;

namespace HarmonyApp.Platforms.Android.ConnectionManagers;

/// <summary>
/// Although it derives from BroadcastReceiver, OnReceive only logs the intent action; discovery
/// happens only by polling bonded devices in Run.
/// </summary>
public class AndroidBluetoothConnectionManager : BroadcastReceiver, IConnectionManager
{
    private readonly BluetoothAdapter? bluetoothAdapter;
    private readonly string bluetoothPermission;
    /// <summary>
    /// Devices are kept only if their reported UUIDs include this value; it is also the transport
    /// UUID for TSL readers and the Zebra scanner peripheral.
    /// </summary>
    private const string SerialUuid = "00001101-0000-1000-8000-00805f9b34fb";

    /// <summary>
    /// Maps a vendor key to model substrings searched for in the device name. The key selects the
    /// case in BluetoothDeviceToPeripheralGroup's switch, so a vendor added here without a matching
    /// case yields a group with no peripherals. A new dictionary is built on every access.
    /// </summary>
    private Dictionary<string, List<string>> SupportedPeripherals
    {
        get
        {
            return new Dictionary<string, List<string>>
            {
                { "Zebra", new List<string> { "RFD8500", "RFD40" } },
                { "TSL", new List<string> { "1128", "1153", "1166", "2128", "2166", "2173", "2136" } }
            };
        }
    }

    /// <summary>
    /// Both events start with a no-op handler, so they are never null when raised.
    /// </summary>
    public event Action<PeripheralGroup> OnDetached = _ => { };

    public event Action<PeripheralGroup> OnAttached = _ => { };

    /// <summary>
    /// Groups already announced through OnAttached, used by Run to avoid announcing one twice;
    /// nothing in this class removes entries.
    /// </summary>
    private readonly List<PeripheralGroup> currentPeripheralGroups = new List<PeripheralGroup>();

    public AndroidBluetoothConnectionManager()
    {
        var bluetoothManager = (BluetoothManager?)Application.Context.GetSystemService(Context.BluetoothService);
        bluetoothAdapter = bluetoothManager?.Adapter;
        // API level 31 introduced the runtime BLUETOOTH_CONNECT permission, and older levels check
        // the legacy BLUETOOTH permission instead; every later check and request uses this one
        // value.
        bluetoothPermission = (int)
                              global::Android.OS.Build.VERSION
                                  .SdkInt >= 31
            ? global::Android.Manifest.Permission.BluetoothConnect
            : global::Android.Manifest.Permission.Bluetooth;
           
        Log.Information("Bluetooth permission is set to {BluetoothPermission} because Android version {AndroidVersion}", bluetoothPermission, global::Android.OS.Build.VERSION.SdkInt);
    }

    /// <summary>
    /// RequestPermissions returns at once with request code 1; the user's answer goes to the
    /// activity's permission-result callback, so this class only sees it on a later
    /// CheckSelfPermission.
    /// </summary>
    private void SetAllBluetoothPermissions(Activity currentActivity)
    {
        try
        {
            ActivityCompat.RequestPermissions(currentActivity, new[]
            {
                bluetoothPermission
            }, 1);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error in setting permissions");
        }
    }

    private static readonly ILogger Log = Serilog.Log.ForContext<AndroidBluetoothConnectionManager>();

    /// <summary>
    /// While the permission is missing or the adapter is absent or off, it waits five seconds and
    /// checks again. Once both conditions hold, it scans the bonded devices a single time and
    /// returns without waiting for cancellation, so devices bonded afterwards are not picked up by
    /// this call.
    /// </summary>
    public async Task Run(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            var grantedOrDeniedPermission = Application.Context.CheckSelfPermission(bluetoothPermission);
            Log.Debug("Current Bluetooth permission: {GrantedOrDenied}", grantedOrDeniedPermission);

            if (grantedOrDeniedPermission == Permission.Granted)
            {
                // The conditional access logs null if the device has no adapter; the null check
                // below runs only after this line.
                Log.Debug("Bluetooth is enabled: {Enabled}", bluetoothAdapter?.IsEnabled);
                // An absent or disabled adapter falls through to the delay below instead of
                // returning.
                if (bluetoothAdapter?.IsEnabled == true)
                {
                    if (bluetoothAdapter == null)
                    {
                        Log.Debug("No Bluetooth adapter found");
                        return;
                    }

                    if (!bluetoothAdapter.IsEnabled)
                    {
                        Log.Debug("Bluetooth adapter is not enabled");
                        return;
                    }

                    if (bluetoothAdapter.BondedDevices == null)
                    {
                        Log.Debug("Bonded devices is null");
                        return;
                    }

                    Log.Debug("Bluetooth available");
                    var bondedDevices = bluetoothAdapter.BondedDevices;

                    foreach (var device in bondedDevices)
                    {
                        var peripheralGroup = BluetoothDeviceToPeripheralGroup(device);
                        // Contains compares a freshly built object using PeripheralGroup's own
                        // equality, so whether a device seen again is announced again depends on
                        // how PeripheralGroup defines Equals.
                        if (peripheralGroup != null)
                            if (!currentPeripheralGroups.Contains(peripheralGroup))
                            {
                                currentPeripheralGroups.Add(peripheralGroup);
                                OnAttached?.Invoke(peripheralGroup);
                            }
                    }

                    return;
                }
            }

            try
            {
                // Cancellation during the delay is swallowed here, and the while condition then
                // ends the loop.
                await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // ignored, exit loop
            }
        }
    }

    /// <summary>
    /// The returned task is already completed, so neither the caller's dialog nor the system
    /// request is awaited.
    /// </summary>
    public Task EnsurePermissions(Func<string, string, Task<bool>> requestPermission)
    {
        var grantedOrDeniedPermission = Application.Context.CheckSelfPermission(bluetoothPermission);
        Log.Information("Current Bluetooth permission: {GrantedOrDenied}", grantedOrDeniedPermission);

        if (grantedOrDeniedPermission == Permission.Granted)
        {
            Log.Information("BluetoothConnect permission available");
        }
        else
        {
            var currentActivity = ActivityStateManager.Default.GetCurrentActivity();

            // This is true after the user has declined before. In that case the caller's
            // requestPermission(title, message) dialog runs on the main thread first, only while
            // the adapter is on, and only a true answer leads to the system request.
            if (currentActivity != null && ActivityCompat.ShouldShowRequestPermissionRationale(currentActivity, bluetoothPermission))
            {
                Serilog.Log.Information("It is required to request permission for Bluetooth");
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (bluetoothAdapter?.IsEnabled == true)
                        requestPermission("Bluetooth", "Would you like to enable Bluetooth? This is necessary to communicate with RFID readers.")
                            .ContinueWith(t =>
                            {
                                if (t.Result)
                                {
                                    Log.Information("Bluetooth permission granted by user");
                                    SetAllBluetoothPermissions(currentActivity);
                                }
                                else
                                    Log.Information("Bluetooth permission denied by user");
                            });
                });
            }
            else
            {
                try
                {
                    Log.Information("No need to ask for permission");
                    SetAllBluetoothPermissions(currentActivity!);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the internal list itself, not a copy, so callers see groups added by later Run
    /// calls.
    /// </summary>
    public List<PeripheralGroup> ListPeripheralGroups()
    {
        return currentPeripheralGroups;
    }

    /// <summary>
    /// Returns null unless the device reports SerialUuid, has a non-empty name, and that name
    /// contains a listed model string; the first vendor whose list matches wins.
    /// </summary>
    private PeripheralGroup? BluetoothDeviceToPeripheralGroup(BluetoothDevice bluetoothDevice)
    {
        var remoteDevice = bluetoothAdapter!.GetRemoteDevice(bluetoothDevice.Address);
        if (remoteDevice == null)
        {
            Log.Warning("Remote devices not available for address {Address}", bluetoothDevice.Address);
            return null;
        }

        var uuids = remoteDevice.GetUuids();

        if (uuids == null)
        {
            Log.Information("UUIds are null for address {Address}", bluetoothDevice.Address);
            return null;
        }

        // UUIDs are compared as parsed Guid values, so letter case in their text form does not
        // matter.
        var guids = uuids.Select(u => new Guid(u.ToString()!)).ToList();
        if (guids.Contains(new Guid(SerialUuid)))
        {
            if (string.IsNullOrEmpty(bluetoothDevice.Name)) return null;
            var deviceVendor = SupportedPeripherals
                .FirstOrDefault(s => s.Value.Any(n => bluetoothDevice.Name != null && bluetoothDevice.Name.Contains(n, StringComparison.InvariantCulture)));

            // FirstOrDefault returns a default pair with a null key and null value when no vendor
            // matches, so comparing with a default pair detects that no vendor matched.
            if (!deviceVendor.Equals(new KeyValuePair<string, List<string>>()))
            {
                var supportedPeripheralName = deviceVendor.Value.FirstOrDefault(v => bluetoothDevice.Name.Contains(v, StringComparison.InvariantCulture));
                var identifier = string.Empty;
                var friendlyName = bluetoothDevice.Name;
                var peripherals = new List<Peripheral>();
                switch (deviceVendor.Key)
                {
                    case "Zebra":
                    {
                        Log.Information("Bonded device: {Name} at address {Address} type {Type} bondState {BondState}", bluetoothDevice.Name, bluetoothDevice.Address, bluetoothDevice.Type, bluetoothDevice.BondState);
                        // Example: the name "RFD40+_1234" matches "RFD40", which gives
                        // friendlyName "Zebra RFD40". Its identifier is "+_1234" after the first
                        // Replace and "1234" after "+_" is removed.
                        friendlyName = $"Zebra {supportedPeripheralName}";
                        if (supportedPeripheralName != null)
                            identifier = bluetoothDevice.Name.Replace(supportedPeripheralName, "");
                        identifier = identifier.Replace("+_", "");

                        // A Zebra reader becomes two peripherals on the same MAC address: the
                        // handheld service on the fixed UUID below and the scanner service on
                        // SerialUuid.
                        peripherals.Add(new Peripheral
                        {
                            PeripheralType = typeof(ZebraHandheldPeripheralService),
                            TransportParameters = new AndroidBluetoothTransportParameters
                            {
                                MacAddress = bluetoothDevice.Address,
                                Uuid = "2ad8a392-0e49-e52c-a6d2-60834c012263"
                            }
                        });

                        peripherals.Add(new Peripheral
                        {
                            PeripheralType = typeof(ZebraScannerSsiPeripheralService),
                            TransportParameters = new AndroidBluetoothTransportParameters
                            {
                                MacAddress = bluetoothDevice.Address,
                                Uuid = SerialUuid
                            }
                        });
                        break;
                    }
                    case "TSL":
                    {
                        Log.Information("Bonded device: {Name} at address {Address} type {Type} bondState {BondState}", bluetoothDevice.Name, bluetoothDevice.Address, bluetoothDevice.Type, bluetoothDevice.BondState);

                        // Example: "000123-1128" gives identifier "000123" and friendlyName "TSL
                        // 1128". A name without '-' keeps an empty identifier and the full device
                        // name as friendlyName.
                        var split = bluetoothDevice.Name?.Split('-');
                        if (split != null && split.Length > 1)
                        {
                            identifier = split[0];
                            friendlyName = $"TSL {split[1]}";
                        }

                        peripherals.Add(new Peripheral
                        {
                            PeripheralType = typeof(TslPeripheralService),
                            TransportParameters = new AndroidBluetoothTransportParameters
                            {
                                MacAddress = bluetoothDevice.Address,
                                Uuid = SerialUuid
                            }
                        });
                        break;
                    }
                }

                return new PeripheralGroup(friendlyName, identifier, 400, PeripheralConnectionTypeEnum.Bluetooth)
                {
                    Peripherals = peripherals
                };
            }
        }

        return null;
    }

    public override void OnReceive(Context? context, Intent? intent)
    {
        Log.Information("Received Android intent with action {Action}", intent!.Action);
    }
}
