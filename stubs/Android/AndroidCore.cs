// Stand-in for the core Android API of Mono.Android that the app calls (Android.App, Android.Content, Android.OS,
// Android.Runtime, Android.Views and the constants of Android.Hardware.Usb). The system side lives in AndroidHost; Bluetooth
// is in Bluetooth.cs.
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

    /// <summary>A managed object with a Java peer.</summary>
    public interface IJavaObject : IDisposable
    {
    }

    public static class Extensions
    {
        /// <summary>Here every peer is its managed object, so the cast is a plain one.</summary>
        public static TResult? JavaCast<TResult>(this IJavaObject? instance) where TResult : class, IJavaObject =>
            (TResult?)instance;
    }
}

namespace Android.OS
{
    /// <summary>What the device reports about itself; the host (or a test) says which device this is.</summary>
    public static class Build
    {
        /// <summary>
        /// Settable here, with fixed defaults; on Android these values come from the device and
        /// cannot be set.
        /// </summary>
        public static string? Brand { get; set; } = "Android";
        public static string? Model { get; set; } = "Generic";

        public static class VERSION
        {
            /// <summary>The Android version the device runs (Android 14 unless the host says otherwise).</summary>
            public static BuildVersionCodes SdkInt { get; set; } = (BuildVersionCodes)34;
        }
    }

    /// <summary>
    /// Only two API levels are named; any other, such as the default 34, is an unnamed cast value.
    /// </summary>
    public enum BuildVersionCodes
    {
        S = 31,
        Tiramisu = 33
    }

    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public interface IInterface : Android.Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    /// <summary>A key-value map as Android's: strings, bundles, string lists and arrays, parcelables.</summary>
    public class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object?> values = new();

        /// <summary>
        /// A null key throws here because the store is a Dictionary; Android's Bundle accepts a
        /// null key.
        /// </summary>
        public void PutString(string? key, string? value) => values[key!] = value;
        public void PutBundle(string? key, Bundle? value) => values[key!] = value;
        public void PutStringArrayList(string? key, IList<string>? value) => values[key!] = value?.ToList();
        public void PutStringArray(string? key, string[]? value) => values[key!] = value;
        public void PutParcelableArray(string? key, IParcelable[]? value) => values[key!] = value;
        public void PutParcelableArrayList(string? key, IList<IParcelable>? value) => values[key!] = value?.ToList();
        internal void Put(string key, object? value) => values[key] = value;
        internal object? Value(string key) => values.GetValueOrDefault(key);

        public string? GetString(string? key) => values.GetValueOrDefault(key!) as string;
        public Bundle? GetBundle(string? key) => values.GetValueOrDefault(key!) as Bundle;
        public bool GetBoolean(string? key) => values.GetValueOrDefault(key!) is true;
        public bool ContainsKey(string? key) => values.ContainsKey(key!);
        public ICollection<string> KeySet() => values.Keys.ToList();

        /// <summary>As Android boxes them: a string as java.lang.String, a list as java.util.ArrayList.</summary>
        public Java.Lang.Object? Get(string? key) => values.GetValueOrDefault(key!) switch
        {
            string text => new Java.Lang.String(text),
            List<string> list => new Java.Util.ArrayList(list.Select(t => (Java.Lang.Object)new Java.Lang.String(t))),
            List<IParcelable> list => new Java.Util.ArrayList(list.Cast<Java.Lang.Object>()),
            Java.Lang.Object value => value,
            _ => null
        };

        public override string ToString() =>
            $"Bundle[{{{string.Join(", ", values.Select(v => $"{v.Key}={Show(v.Value)}"))}}}]";

        private static string? Show(object? value) => value switch
        {
            IEnumerable<string> list => $"[{string.Join(", ", list)}]",
            IEnumerable<IParcelable> list => $"[{string.Join(", ", list)}]",
            _ => value?.ToString()
        };
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string? PackageName { get; set; }
    }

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

            /// <summary>
            /// Only records the id and ignores force; Android applies the style's attributes to the
            /// theme.
            /// </summary>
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

    public partial class Intent : Java.Lang.Object
    {
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        private readonly Android.OS.Bundle extras = new();

        public Intent()
        {
        }

        public Intent(string? action)
        {
            Action = action;
        }

        public string? Action { get; set; }

        /// <summary>Null while the intent has no extras, as on Android.</summary>
        public Android.OS.Bundle? Extras => extras.KeySet().Count == 0 ? null : extras;

        public Intent SetAction(string? action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, string? value) => Put(name, value);
        public Intent PutExtra(string name, Android.OS.Bundle? value) => Put(name, value);

        public bool HasExtra(string name) => extras.ContainsKey(name);
        public int GetIntExtra(string name, int defaultValue) => extras.Value(name) is int i ? i : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.Value(name) is bool b ? b : defaultValue;
        public string? GetStringExtra(string name) => extras.GetString(name);
        public Android.OS.Bundle? GetBundleExtra(string name) => extras.GetBundle(name);

        /// <summary>
        /// Prints every extra with its value; Android's Intent.toString only notes that extras are
        /// present.
        /// </summary>
        public override string ToString() =>
            $"Intent {{ act={Action}{string.Concat(extras.KeySet().Select(k => $" {k}={extras.Value(k)}"))} }}";

        private Intent Put(string name, object? value)
        {
            extras.Put(name, value);
            return this;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public List<string> Actions { get; } = new();
        public List<string> Categories { get; } = new();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action) => Actions.Add(action);
        public void AddCategory(string category) => Categories.Add(category);
        public bool MatchAction(string? action) => action != null && Actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>
    /// An application or activity context: every call goes to the system (the host's context, Application.Context).
    /// </summary>
    public partial class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";

        public virtual Android.Content.PM.ApplicationInfo? ApplicationInfo => global::Android.App.Application.Context.ApplicationInfo;

        public virtual Java.Lang.Object? GetSystemService(string name) =>
            global::Android.App.Application.Context.GetSystemService(name);

        public virtual Intent? RegisterReceiver(BroadcastReceiver? receiver, IntentFilter? filter, ReceiverFlags flags) =>
            global::Android.App.Application.Context.RegisterReceiver(receiver, filter, flags);

        public virtual void UnregisterReceiver(BroadcastReceiver? receiver) =>
            global::Android.App.Application.Context.UnregisterReceiver(receiver);

        public virtual void SendBroadcast(Intent? intent) => global::Android.App.Application.Context.SendBroadcast(intent);

        public virtual Android.Content.PM.Permission CheckSelfPermission(string permission) =>
            global::Android.App.Application.Context.CheckSelfPermission(permission);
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

namespace Android.Hardware.Usb
{
    public partial class UsbManager : Java.Lang.Object
    {
        public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public const string ActionUsbAccessoryDetached = "android.hardware.usb.action.USB_ACCESSORY_DETACHED";
    }
}
