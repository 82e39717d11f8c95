/*
 * Hosts the app as its launcher activity and turns hardware key presses into app-wide broadcasts.
 * OnCreate switches from the splash theme to the main theme, then installs a service worker client
 * for web content. DispatchKeyEvent keeps the last seen up/down state for each key code in a
 * concurrent dictionary. It sends a KEY_EVENT broadcast only when a key is first seen or its state
 * flips. It always hands the event on to the base dispatch.
 */
using System.Collections.Concurrent;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Usb;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using HarmonyApp.Platforms.Android.Peripherals.ZebraDataWedge;
using HarmonyApp.Transport;
using HarmonyReaderCommon.Interfaces;
using Serilog;
using static AndroidX.Core.App.ActivityCompat;
using AndroidApp = Android.App.Application;

namespace HarmonyApp.Platforms.Android;

[Activity(
    Theme = "@style/Maui.SplashTheme",
    MainLauncher = true,
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density,
    ScreenOrientation = ScreenOrientation.Portrait,
    LaunchMode = LaunchMode.SingleTop,
    Label = "Harmony")]
[IntentFilter(new[]
{
    // USB
    UsbManager.ActionUsbDeviceAttached,
    UsbManager.ActionUsbAccessoryDetached,
    // CSL
    BluetoothDevice.ActionFound,
    // Datawedge
    ZebraDataWedgeBroadcastReceiver.DataWedgeResultAction,
    ZebraDataWedgeBroadcastReceiver.DataWedgeNotificationAction,
    ZebraDataWedgeBroadcastReceiver.DataCaptureActionResult,
    Intent.CategoryDefault,
    "com.obrovan.harmony.RECEIVER_NOT_EXPORTED"
})]
[MetaData(UsbManager.ActionUsbDeviceAttached, Resource = "@xml/device_filter")]
[MetaData(UsbManager.ActionUsbDeviceDetached, Resource = "@xml/device_filter")]
[Register("com.obrovan.harmony.RECEIVER_NOT_EXPORTED")]
public class MainActivity : MauiAppCompatActivity
{
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext<MainActivity>();

    // Last broadcast state per key code: true after a down event, false after an up event.
    private readonly ConcurrentDictionary<int, bool> keyValueDictionary = new();
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        // The style is applied before base.OnCreate so the views the base creates use the main
        // theme rather than the splash theme declared on the activity.
        Theme?.ApplyStyle(Resource.Style.Maui_MainTheme_NoActionBar, false);

        base.OnCreate(savedInstanceState);
        var serviceWorkerController = global::Android.Webkit.ServiceWorkerController.Instance;
        serviceWorkerController.SetServiceWorkerClient(new Views.HarmonyServiceWorkerClient());
        serviceWorkerController.ServiceWorkerWebSettings.AllowContentAccess = true;
    }

    public override bool DispatchKeyEvent(KeyEvent? e)
    {
        var keyCode = (int)e!.KeyCode;
        var isKeyDown = e.Action == KeyEventActions.Down;
        // Example: the first down of a key adds true and broadcasts. Auto-repeat downs fail
        // TryUpdate because the stored value is already true, so nothing is sent. The up event
        // finds true, which equals the comparand !false, so it stores false and broadcasts.
        if (!keyValueDictionary.TryAdd(keyCode, isKeyDown))
        {
            if (keyValueDictionary.TryUpdate(keyCode, isKeyDown, !isKeyDown))
            {
                Log.Debug("Sending key event broadcast with recent value {Value}", isKeyDown);
                SendBroadcast(new Intent().SetAction("com.obrovan.harmony.KEY_EVENT").PutExtra("KEY_CODE", keyCode).PutExtra("KEY_VALUE", isKeyDown));
            }
        }
        else
        {
            Log.Debug("Keycode {Code} not found, sending event with value {Value}", keyCode, isKeyDown);
            SendBroadcast(new Intent().SetAction("com.obrovan.harmony.KEY_EVENT").PutExtra("KEY_CODE", keyCode).PutExtra("KEY_VALUE", isKeyDown));
        }
        return base.DispatchKeyEvent(e);
    }
}
