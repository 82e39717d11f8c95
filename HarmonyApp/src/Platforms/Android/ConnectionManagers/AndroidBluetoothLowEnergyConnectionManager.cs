/*
 * Scans for Bluetooth Low Energy devices through the Plugin.BLE adapter. Each device whose name
 * starts with CS108Reader is announced through OnAttached as a CSL group with one peripheral.
 * StartScanningForAvailablePeripheralGroups subscribes AdapterOnDeviceDiscovered and starts a
 * three-second scan, filtered by service UUID, in the background; the handler is removed when a
 * started scan ends. EnsurePermissions obtains the BLUETOOTH_SCAN permission the scan needs. No
 * discovered group is stored, so ListPeripheralGroups returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using AsyncAwaitBestPractices;
using HarmonyApp.Platforms.Android.Peripherals.CslCs108;
using HarmonyApp.Platforms.Android.Transport;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Serilog;
using Debug = System.Diagnostics.Debug;
using Permission = Android.Content.PM.Permission;
using Task = System.Threading.Tasks.Task;

namespace HarmonyApp.Platforms.Android.ConnectionManagers;

public class AndroidBluetoothLowEnergyConnectionManager : IConnectionManager
{
    /// <summary>
    /// The native adapter is used only to check that Bluetooth is on before the permission dialog
    /// is shown; scanning goes through Plugin.BLE.
    /// </summary>
    private readonly BluetoothAdapter? bluetoothAdapter;
    private static readonly ILogger Log = Serilog.Log.ForContext<AndroidBluetoothLowEnergyConnectionManager>();

    public event Action<PeripheralGroup>? OnDetached;

    public event Action<PeripheralGroup>? OnAttached;

    public AndroidBluetoothLowEnergyConnectionManager()
    {
        var bluetoothManager = (BluetoothManager?)Application.Context.GetSystemService(Context.BluetoothService);
        bluetoothAdapter = bluetoothManager?.Adapter;
    }

    public List<PeripheralGroup> ListPeripheralGroups()
    {
        return new List<PeripheralGroup>();
    }

    public void StartScanningForAvailablePeripheralGroups()
    {
        var adapter = CrossBluetoothLE.Current.Adapter;

        // Returning early keeps a second call from adding another DeviceDiscovered subscription
        // while a scan is running.
        if (adapter.IsScanning)
        {
            Log.Information("Adapter is already scanning, returning...");
            return;
        }
        // ScanTimeout is in milliseconds, so each scan lasts about three seconds.
        adapter.ScanTimeout = 3000;
        adapter.ScanMode = Plugin.BLE.Abstractions.Contracts.ScanMode.LowLatency;
        adapter.DeviceDiscovered += AdapterOnDeviceDiscovered;

        // BLUETOOTH_SCAN is a runtime permission only from API 31.
        var grantedOrDeniedPermission = Application.Context.CheckSelfPermission(global::Android.Manifest.Permission.BluetoothScan);

        if (grantedOrDeniedPermission == Permission.Granted)
        {
            Log.Information("Start scanning...");
            // Only devices advertising this service UUID reach the handler, where the name check
            // narrows them further.
            var scanFilterOptions = new ScanFilterOptions
            {
                ServiceUuids = new[]
                {
                    new Guid("00009800-0000-1000-8000-00805F9B34FB")
                }
            };
            // The scan is not awaited. The continuation logs the fault or the completion and then
            // unsubscribes the handler, and SafeFireAndForget logs anything thrown outside that
            // continuation.
            Task.Run(async () => await adapter.StartScanningForDevicesAsync(scanFilterOptions)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        var exception = t.Exception ?? new Exception();
                        Log.Error(exception, "Exception in StartScanningForDevicesAsync: {Message}", exception.Message);
                    }
                    else
                    {
                        Log.Information("Scanning finished");
                    }

                    adapter.DeviceDiscovered -= AdapterOnDeviceDiscovered;
                })).SafeFireAndForget(ex =>
            {
                Log.Error(ex, "Exception in StartScanningForDevicesAsync");
            });
        }
    }

    /// <summary>
    /// The cast to the Android device type exposes the native MAC address, which becomes the group
    /// identifier. The plugin's device Id goes into the transport parameters beside it. Nothing is
    /// recorded, so a reader is announced again on every scan that reports it.
    /// </summary>
    private void AdapterOnDeviceDiscovered(object? sender, DeviceEventArgs deviceEventArgs)
    {
        var androidDevice = (Plugin.BLE.Android.Device)deviceEventArgs.Device;
        var macAddress = androidDevice.BluetoothDevice.Address;

        // Name can be null for unnamed advertisers; such devices are skipped.
        if (deviceEventArgs.Device.Name?.StartsWith("CS108Reader") == true)
        {
            var pg = new PeripheralGroup("CSL 108", macAddress, 500, PeripheralConnectionTypeEnum.Bluetooth)
            {
                Peripherals = new List<Peripheral>
                {
                    new Peripheral
                    {
                        PeripheralType = typeof(CslCs108PeripheralService),
                        TransportParameters = new AndroidBluetoothLowEnergyCslTransportParameters
                        {
                            MacAddress = macAddress,
                            Id = deviceEventArgs.Device.Id
                        }
                    }
                }
            };
            // Subscriber exceptions are logged here so they do not propagate back into the
            // plugin's event dispatch.
            try
            {
                OnAttached?.Invoke(pg);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception in OnAttached");
            }
        }
    }

    private void SetAllBluetoothPermissions(Activity currentActivity)
    {
        try
        {
            ActivityCompat.RequestPermissions(currentActivity, new[]
            {
                global::Android.Manifest.Permission.BluetoothScan
            }, 1);
            Log.Information("Bluetooth Scan permissions set");
        }
        catch (Exception e)
        {
            Log.Error(e, "Error in setting Bluetooth Scan permission");
        }
    }

    /// <summary>
    /// This waits for a foreground activity instead of reading one that may be null, and checks
    /// only BLUETOOTH_SCAN. The task completes once the dialog is scheduled or the system request
    /// is issued, not when the user answers.
    /// </summary>
    public async Task EnsurePermissions(Func<string, string, Task<bool>> requestPermission)
    {
        var grantedOrDeniedPermissionBluetoothScan = Application.Context.CheckSelfPermission(global::Android.Manifest.Permission.BluetoothScan);
        Log.Information("Current Bluetooth permission: {GrantedOrDenied}", grantedOrDeniedPermissionBluetoothScan);

        if (grantedOrDeniedPermissionBluetoothScan == Permission.Granted)
        {
            Log.Information("BluetoothConnect permission available");
        }
        else
        {
            var currentActivity = await Platform.WaitForActivityAsync(CancellationToken.None);

            // This is true after an earlier refusal. The caller's dialog is then shown on the main
            // thread, only while the adapter is on, and a true answer triggers the system request.
            if (ActivityCompat.ShouldShowRequestPermissionRationale(currentActivity, global::Android.Manifest.Permission.BluetoothScan))
            {
                Log.Information("Required to show request permission rationale for BluetoothScan");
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
                                {
                                    Log.Information("Bluetooth permission denied by user");
                                }
                            });
                });
            }
            else
            {
                Log.Information("Not required to show request permission rationale for BluetoothScan");
                try
                {
                    SetAllBluetoothPermissions(currentActivity);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
    }
}
