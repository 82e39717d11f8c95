// Stand-in for Android's runtime permissions (Android.Manifest.Permission, Context.CheckSelfPermission and the system's
// permission dialog behind ActivityCompat.RequestPermissions), ParcelUuid, and the current activity that MAUI-Android
// tracks (ActivityStateManager, Platform.WaitForActivityAsync). The host keeps which permissions the user granted.
using Android.Content.PM;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }

    public partial class AndroidHost
    {
        private readonly HashSet<string> grantedPermissions = new();

        /// <summary>The activity in front (MAUI-Android records it when the activity is created).</summary>
        public static global::Android.App.Activity? CurrentActivity { get; set; }

        /// <summary>Every permission the app asked the user for, in order.</summary>
        public List<string> RequestedPermissions { get; } = new();

        /// <summary>How the user answers the permission dialog.</summary>
        public bool UserAllowsPermissions { get; set; } = true;

        /// <summary>Permissions the user denied before, for which Android says to show a rationale first.</summary>
        public HashSet<string> PermissionsWithRationale { get; } = new();

        public override Permission CheckSelfPermission(string permission)
        {
            lock (grantedPermissions)
            {
                return grantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }

        /// <summary>The host's part: the user revokes every permission in the app's settings.</summary>
        public void RevokePermissions()
        {
            lock (grantedPermissions)
            {
                grantedPermissions.Clear();
            }
        }

        /// <summary>The system shows its dialog; the user's answer comes later, on the main thread.</summary>
        internal void RequestPermissions(string[] permissions)
        {
            lock (RequestedPermissions)
            {
                RequestedPermissions.AddRange(permissions);
            }

            Post(() =>
            {
                if (!UserAllowsPermissions)
                {
                    return;
                }

                lock (grantedPermissions)
                {
                    grantedPermissions.UnionWith(permissions);
                }
            });
        }
    }
}

namespace Android.OS
{
    public class ParcelUuid : Java.Lang.Object
    {
        private readonly Java.Util.UUID uuid;

        public ParcelUuid(Java.Util.UUID uuid)
        {
            this.uuid = uuid;
        }

        public override string ToString() => uuid.ToString();
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public class ActivityStateManager
    {
        public static ActivityStateManager Default { get; } = new();

        public global::Android.App.Activity? GetCurrentActivity() => global::Android.AndroidHost.CurrentActivity;
    }

    public static class PlatformExtensions
    {
        extension(Platform)
        {
            /// <summary>Completes once an activity is in front.</summary>
            public static async Task<global::Android.App.Activity> WaitForActivityAsync(CancellationToken cancellationToken = default)
            {
                while (global::Android.AndroidHost.CurrentActivity == null)
                {
                    await Task.Delay(50, cancellationToken);
                }

                return global::Android.AndroidHost.CurrentActivity;
            }
        }
    }
}
