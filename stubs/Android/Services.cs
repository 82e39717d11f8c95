// Stand-in for the bound-service part of Android.Content (Context.BindService/UnbindService, IServiceConnection,
// ComponentName, explicit intents) and the system's service registries behind it: services other apps export (by
// package/class) and hidden system services (android.os.ServiceManager). The host installs them.
using Android.Content;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum Bind
    {
        AutoCreate = 1
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            (PackageName, ClassName) = (packageName, className);
        }

        public string PackageName { get; }
        public string ClassName { get; }

        public override string ToString() => $"ComponentInfo{{{PackageName}/{ClassName}}}";
    }

    public interface IServiceConnection : Android.Runtime.IJavaObject
    {
        void OnServiceConnected(ComponentName? name, IBinder? service);
        void OnServiceDisconnected(ComponentName? name);
    }

    public partial class Context
    {
        public const string UsbService = "usb";

        public virtual bool BindService(Intent? service, IServiceConnection conn, Bind flags) =>
            global::Android.App.Application.Context.BindService(service, conn, flags);

        public virtual void UnbindService(IServiceConnection conn) => global::Android.App.Application.Context.UnbindService(conn);
    }

    public partial class Intent
    {
        public ComponentName? Component { get; private set; }

        public Intent SetClassName(string packageName, string className)
        {
            Component = new ComponentName(packageName, className);
            return this;
        }

        public Intent PutExtra(string name, IParcelable? value) => Put(name, value);

        public Java.Lang.Object? GetParcelableExtra(string name) => extras.Value(name) as Java.Lang.Object;

        /// <summary>Null when the extra is not of that class.</summary>
        public Java.Lang.Object? GetParcelableExtra(string name, Java.Lang.Class clazz) =>
            clazz.IsInstance(extras.Value(name)) ? (Java.Lang.Object?)extras.Value(name) : null;
    }
}

namespace Android
{
    public partial class AndroidHost
    {
        private readonly Dictionary<string, Func<IBinder>> exportedServices = new();
        private readonly Dictionary<string, IBinder> systemServices = new();
        private readonly List<IServiceConnection> connections = new();

        public Android.Hardware.Usb.UsbManager UsbManager { get; } = new();

        /// <summary>Another app's exported service, bound by package and class name; onBind gives its binder.</summary>
        public void InstallService(string packageName, string className, Func<IBinder> onBind)
        {
            lock (exportedServices)
            {
                exportedServices[$"{packageName}/{className}"] = onBind;
            }
        }

        /// <summary>A hidden system service, found by name with android.os.ServiceManager.getService.</summary>
        public void AddSystemService(string name, IBinder binder)
        {
            lock (exportedServices)
            {
                systemServices[name] = binder;
            }
        }

        internal IBinder? GetSystemBinder(string name)
        {
            lock (exportedServices)
            {
                return systemServices.GetValueOrDefault(name);
            }
        }

        /// <summary>False when no such service is installed; otherwise the connection gets the binder later, on the main thread.</summary>
        public override bool BindService(Intent? service, IServiceConnection conn, Bind flags)
        {
            // The flags are not read here, so a binding is made even without AutoCreate, while
            // Android needs that flag to start a service that is not already running.
            var component = service?.Component;
            Func<IBinder>? onBind;
            lock (exportedServices)
            {
                onBind = component == null ? null : exportedServices.GetValueOrDefault($"{component.PackageName}/{component.ClassName}");
                if (onBind != null)
                {
                    connections.Add(conn);
                }
            }

            if (onBind == null)
            {
                return false;
            }

            // onBind runs again for every bind in this stub, while Android calls a service's
            // onBind once and hands later clients the same binder.
            Post(() => conn.OnServiceConnected(component, onBind()));
            return true;
        }

        public override void UnbindService(IServiceConnection conn)
        {
            lock (exportedServices)
            {
                if (!connections.Remove(conn))
                {
                    throw new Java.Lang.IllegalArgumentException("Service not registered: " + conn);
                }
            }
        }
    }
}
