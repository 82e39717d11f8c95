// Stand-in for the core Android API of Mono.Android that the app calls (Android.App, Android.Content, Android.OS,
// Android.Runtime, Android.Views and the constants of Android.Bluetooth / Android.Hardware.Usb). The system side lives in AndroidHost.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public class Theme : Java.Lang.Object
        {
            /// <summary>The style resource ids applied so far, in order.</summary>
            public List<int> AppliedStyles { get; } = new();

            public void ApplyStyle(int resId, bool force) => AppliedStyles.Add(resId);
        }
    }
}

namespace Android.Content
{
    public enum ReceiverFlags
    {
        Exported = 2,
        NotExported = 4
    }

    public class Intent : Java.Lang.Object
    {
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        private readonly Dictionary<string, object?> extras = new();

        public Intent()
        {
        }

        public Intent(string? action)
        {
            Action = action;
        }

        public string? Action { get; set; }

        public Intent SetAction(string? action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, string? value) => Put(name, value);

        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
        public string? GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;

        public override string ToString() =>
            $"Intent {{ act={Action}{string.Concat(extras.Select(e => $" {e.Key}={e.Value}"))} }}";

        private Intent Put(string name, object? value)
        {
            extras[name] = value;
            return this;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public List<string> Actions { get; } = new();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action) => Actions.Add(action);
        public bool MatchAction(string? action) => action != null && Actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>
    /// An application or activity context: every call goes to the system (the host's context, Application.Context).
    /// </summary>
    public class Context : Java.Lang.Object
    {
        public virtual Intent? RegisterReceiver(BroadcastReceiver? receiver, IntentFilter? filter, ReceiverFlags flags) =>
            global::Android.App.Application.Context.RegisterReceiver(receiver, filter, flags);

        public virtual void UnregisterReceiver(BroadcastReceiver? receiver) =>
            global::Android.App.Application.Context.UnregisterReceiver(receiver);

        public virtual void SendBroadcast(Intent? intent) => global::Android.App.Application.Context.SendBroadcast(intent);
    }
}

namespace Android.App
{
    /// <summary>Application object; Application.Context is the system's application context (the host).</summary>
    public class Application : global::Android.Content.Context
    {
        public static global::Android.Content.Context Context { get; internal set; } = null!;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : global::Android.Content.Context
    {
        public global::Android.Content.Res.Resources.Theme? Theme { get; } = new();

        /// <summary>What Android does when it launches the activity: runs OnCreate on the main thread.</summary>
        public void PerformCreate(global::Android.OS.Bundle? savedInstanceState) => OnCreate(savedInstanceState);

        protected virtual void OnCreate(global::Android.OS.Bundle? savedInstanceState)
        {
        }

        /// <summary>No view consumes the key here, so the event counts as not handled.</summary>
        public virtual bool DispatchKeyEvent(global::Android.Views.KeyEvent? e) => false;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public global::Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public global::Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public global::Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public string? Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string? Resource { get; set; }
    }
}

namespace Android.Views
{
    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    /// <summary>Key codes are passed through as numbers; only a few are named.</summary>
    public enum Keycode
    {
        Unknown = 0,
        VolumeUp = 24,
        VolumeDown = 25,
        Enter = 66,
        Button1 = 188
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }
}

namespace Android.Bluetooth
{
    public class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
    }
}

namespace Android.Hardware.Usb
{
    public class UsbManager : Java.Lang.Object
    {
        public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public const string ActionUsbAccessoryDetached = "android.hardware.usb.action.USB_ACCESSORY_DETACHED";
    }
}
