/*
 * Listens for a custom key-event broadcast and passes its key code and pressed flag on to every
 * registered callback. One instance is created when the class is first used, and it registers
 * itself with the application context for that action. Callers add or remove callbacks through the
 * static methods, keyed by an owner object. Disposing the receiver unregisters it.
 */
using System.Collections.Concurrent;
using Android.App;
using Android.Content;
using Serilog;

namespace HarmonyApp.Peripherals;

public class KeyEventBroadcastReceiver: BroadcastReceiver
{
    private static KeyEventBroadcastReceiver keyEventBroadcastReceiver = new KeyEventBroadcastReceiver();
    private static readonly ILogger Log = Serilog.Log.ForContext<KeyEventBroadcastReceiver>();

    /// <summary>
    /// Keyed by the caller's owner object, so each owner holds at most one callback. The dictionary
    /// is concurrent so that delivery can enumerate it while callers add or remove entries.
    /// </summary>
    private readonly ConcurrentDictionary<object, Action<int, bool>> keyEventCallbacks = new();

    private KeyEventBroadcastReceiver()
    {
        Register();
    }

    public override void OnReceive(Context context, Intent intent)
    {
        if (intent is { Action: "com.obrovan.harmony.KEY_EVENT" })
        {
            // If an extra is missing, the key code falls back to 0 and the value to false.
            var keyCode = intent.GetIntExtra("KEY_CODE", 0);
            var keyValue = intent.GetBooleanExtra("KEY_VALUE", false);
            Log.Information("Received intent with value {Value}", keyValue);
            
            foreach (var (_, callback) in keyEventCallbacks)
            {
                callback?.Invoke(keyCode, keyValue);
            }
        }
    }
        
    private void Register()
    {
        var filter = new IntentFilter();
        filter.AddAction("com.obrovan.harmony.KEY_EVENT");
        // The Exported flag lets broadcasts sent by other apps reach this receiver.
        global::Android.App.Application.Context.RegisterReceiver(this, filter, ReceiverFlags.Exported);
    }
    
    private void Unregister()
    {
        global::Android.App.Application.Context.UnregisterReceiver(this);
    }

    private static KeyEventBroadcastReceiver Instance()
    {
        return keyEventBroadcastReceiver ??= new KeyEventBroadcastReceiver();
    }

    public static void AddKeyEventCallback(object context, Action<int, bool> callback)
    {
        // The update factory returns the new callback, so registering again with the same owner
        // replaces the earlier callback instead of adding a second one.
        Instance().keyEventCallbacks.AddOrUpdate(context, callback, (_, _) => callback);
    }
    
    public static void RemoveKeyEventCallBack(object context)
    {
        Instance().keyEventCallbacks.TryRemove(context, out _);
    }

    protected override void Dispose(bool disposing)
    {
        Unregister();       
        base.Dispose(disposing);
    }
}
