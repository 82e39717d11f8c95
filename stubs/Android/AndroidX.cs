// Stand-in for the AndroidX.Core namespaces the app imports (Xamarin.AndroidX.Core): the permission requests of
// ActivityCompat go to the host's permission dialog.
namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(global::Android.App.Activity activity, string[] permissions, int requestCode) =>
            global::Android.AndroidHost.Current!.RequestPermissions(permissions);

        public static bool ShouldShowRequestPermissionRationale(global::Android.App.Activity activity, string permission) =>
            global::Android.AndroidHost.Current!.PermissionsWithRationale.Contains(permission);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
    }
}
