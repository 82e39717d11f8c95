// Stand-in for the Android system the app runs on: the application context (runtime-registered broadcast receivers,
// broadcast delivery, system services, the installed DataWedge), the main thread (looper, its SynchronizationContext and MAUI dispatcher) and, for MAUI-Android,
// rendering of the views whose platform view is a stand-in Android view. The launcher (stubs/Launcher) starts it.
using System.Collections.Concurrent;
using Android.Content;
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

namespace Android;

public partial class AndroidHost : Context
{
    private static readonly BlockingCollection<Action> MainQueue = new();
    private static Thread? mainThread;
    private readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new();
    private readonly global::Android.Bluetooth.BluetoothManager bluetoothManager = new();

    private AndroidHost(string packageName)
    {
        PackageName = packageName;
    }

    public override global::Android.Content.PM.ApplicationInfo? ApplicationInfo => new() { PackageName = PackageName };

    /// <summary>The Zebra DataWedge service; the app finds it on Zebra devices (Build.Brand).</summary>
    public DataWedgeApp DataWedge { get; private set; } = null!;

    public override Java.Lang.Object? GetSystemService(string name) => name switch
    {
        BluetoothService => bluetoothManager,
        UsbService => UsbManager,
        _ => null
    };

    public static AndroidHost? Current { get; private set; }
    public string PackageName { get; }

    /// <summary>Every WebView created in the app, oldest first.</summary>
    public static List<global::Android.Webkit.WebView> WebViews { get; } = new();

    /// <summary>Raised when the app evaluates a script in a page (the app's messages to the page).</summary>
    public static event Action<global::Android.Webkit.WebView, string>? ScriptEvaluated;

    /// <summary>
    /// Boots the system once per process: the app's private data folder (where Android's MyDocuments points; by
    /// default kept across runs under the temp folder), main thread, MAUI dispatcher and the application context.
    /// </summary>
    public static AndroidHost Start(string packageName, string? dataDirectory = null)
    {
        lock (MainQueue)
        {
            if (Current != null)
            {
                return Current;
            }

            dataDirectory ??= Path.Combine(Path.GetTempPath(), "android-host", packageName);
            Directory.CreateDirectory(Path.Combine(dataDirectory, "Documents"));
            Environment.SetEnvironmentVariable("HOME", dataDirectory);
            Current = new AndroidHost(packageName);
            global::Android.App.Application.Context = Current;
            Current.DataWedge = new DataWedgeApp(Current);
            mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            mainThread.Start();
            DispatcherProvider.SetCurrent(new MainDispatcherProvider());
            return Current;
        }
    }

    public static bool IsMainThread => Thread.CurrentThread == mainThread;

    /// <summary>Queues work on the main thread.</summary>
    public static void Post(Action action)
    {
        if (mainThread == null)
        {
            action();
            return;
        }

        MainQueue.Add(action);
    }

    /// <summary>Runs work on the main thread and waits for it (inline when already there).</summary>
    public static T Invoke<T>(Func<T> func)
    {
        if (mainThread == null || IsMainThread)
        {
            return func();
        }

        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() =>
        {
            try
            {
                done.SetResult(func());
            }
            catch (Exception e)
            {
                done.SetException(e);
            }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public static void Invoke(Action action) => Invoke(() =>
    {
        action();
        return true;
    });

    /// <summary>Raised for every broadcast the app sends.</summary>
    public static event Action<Intent>? BroadcastSent;

    internal static void RaiseScriptEvaluated(global::Android.Webkit.WebView view, string script) => ScriptEvaluated?.Invoke(view, script);

    public override Intent? RegisterReceiver(BroadcastReceiver? receiver, IntentFilter? filter, ReceiverFlags flags)
    {
        lock (receivers)
        {
            receivers.Add((receiver!, filter!));
        }

        return null;
    }

    public override void UnregisterReceiver(BroadcastReceiver? receiver)
    {
        lock (receivers)
        {
            if (receivers.RemoveAll(r => r.Receiver == receiver) == 0)
            {
                throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }
    }

    /// <summary>Delivers the intent to each receiver whose filter has its action, later, on the main thread.</summary>
    public override void SendBroadcast(Intent? intent)
    {
        BroadcastSent?.Invoke(intent!);
        List<BroadcastReceiver> matching;
        lock (receivers)
        {
            matching = receivers.Where(r => r.Filter.MatchAction(intent?.Action)).Select(r => r.Receiver).ToList();
        }

        foreach (var receiver in matching)
        {
            Post(() => receiver.OnReceive(this, intent!));
        }
    }

    /// <summary>
    /// MAUI-Android's part of showing a window: gives each view whose handler has a stand-in Android platform view its
    /// handler (MAUI's own handlers have no platform view on plain net10.0), then runs the window's lifecycle.
    /// </summary>
    public static void ShowWindow(IWindow window, IMauiContext mauiContext)
    {
        Attach((IVisualTreeElement)window, mauiContext);
        window.Created();
        window.Activated();
        window.Resumed();
    }

    private static void Attach(IVisualTreeElement element, IMauiContext mauiContext)
    {
        if (element is IElement mauiElement && HasStandInPlatformView(mauiContext.Handlers.GetHandlerType(element.GetType())))
        {
            mauiElement.ToHandler(mauiContext);
        }

        foreach (var child in element.GetVisualChildren())
        {
            Attach(child, mauiContext);
        }
    }

    private static bool HasStandInPlatformView(Type? handlerType)
    {
        for (var type = handlerType; type != null; type = type.BaseType)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ViewHandler<,>))
            {
                return type.GetGenericArguments()[1].Assembly == typeof(AndroidHost).Assembly;
            }
        }

        return false;
    }

    private static void Loop()
    {
        SynchronizationContext.SetSynchronizationContext(new MainSynchronizationContext());
        foreach (var action in MainQueue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Unhandled exception on the main thread: {e}");
            }
        }
    }

    private sealed class MainSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => AndroidHost.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    private sealed class MainDispatcherProvider : IDispatcherProvider
    {
        private readonly MainDispatcher dispatcher = new();
        public IDispatcher? GetForCurrentThread() => IsMainThread ? dispatcher : null;
    }

    private sealed class MainDispatcher : IDispatcher
    {
        public bool IsDispatchRequired => !IsMainThread;

        public bool Dispatch(Action action)
        {
            Post(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Post(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new MainTimer();
    }

    private sealed class MainTimer : IDispatcherTimer
    {
        private Timer? timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(_ => Post(() =>
            {
                if (!IsRepeating)
                {
                    Stop();
                }

                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
