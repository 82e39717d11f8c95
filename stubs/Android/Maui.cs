// Stand-in for MAUI's Android part (Microsoft.Maui.MauiApplication / MauiAppCompatActivity of the net10.0-android
// build), which the plain net10.0 MAUI package lacks: the application builds the MauiApp, the activity creates the
// app's window and shows it on the host; the activity becomes the current one.
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui;

public abstract class MauiApplication : global::Android.App.Application, IPlatformApplication
{
    protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
    {
    }

    public static MauiApplication Current { get; private set; } = null!;
    public IServiceProvider Services { get; protected set; } = null!;
    public IApplication Application { get; protected set; } = null!;

    protected abstract MauiApp CreateMauiApp();

    public override void OnCreate()
    {
        Current = this;
        IPlatformApplication.Current = this;
        Services = CreateMauiApp().Services;
        Application = Services.GetRequiredService<IApplication>();
        base.OnCreate();
    }
}

public class MauiAppCompatActivity : global::Android.App.Activity
{
    public IWindow? Window { get; private set; }

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        global::Android.AndroidHost.CurrentActivity = this;
        var mauiContext = new MauiContext(MauiApplication.Current.Services);
        Window = MauiApplication.Current.Application.CreateWindow(new ActivationState(mauiContext));
        global::Android.AndroidHost.ShowWindow(Window, mauiContext);
    }
}
