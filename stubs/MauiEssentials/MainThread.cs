// Stand-in for Microsoft.Maui.ApplicationModel.MainThread of MAUI Essentials' Android build: the plain net10.0 build
// throws NotImplementedInReferenceAssembly, so this copy is compiled into the app (it wins over the package's type,
// warning CS0436) and runs the action on the host's main thread.
namespace Microsoft.Maui.ApplicationModel;

public static class MainThread
{
    public static bool IsMainThread => global::Android.AndroidHost.IsMainThread;

    public static void BeginInvokeOnMainThread(Action action) => global::Android.AndroidHost.Post(action);
}
