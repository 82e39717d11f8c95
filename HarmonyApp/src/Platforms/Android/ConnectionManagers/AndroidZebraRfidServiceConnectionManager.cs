/*
 * Connects to the RFID manager service and reports the reader it exposes as a peripheral group
 * through OnAttached and OnDetached. Start chooses a route by device model: on TC20 it binds the
 * service by intent and receives the interface later in OnServiceConnected; on MC33 it fetches the
 * binder directly from the system service manager. Both routes store the interface and call
 * RfidDeviceInterfaceChanged, which wires up status callbacks and completes the Started task that
 * Start waits on. Run idles until cancellation and then releases the interface and the binding.
 */
using Android.Runtime;
using AsyncAwaitBestPractices;
using Com.Zebra.Rfid.Api3;
using HarmonyApp.Peripherals.ZebraHandheld;
using HarmonyApp.Platforms.Android.Transport;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;
using Java.Lang;
using Android.App;
using Android.Content;
using Android.OS;
using Application = Android.App.Application;
using Object = Java.Lang.Object;
using ILogger = Serilog.ILogger;
using Log = Serilog.Log;

namespace HarmonyApp.Platforms.Android.ConnectionManagers;

public class AndroidZebraRfidServiceConnectionManager : Java.Lang.Object, IConnectionManager, IServiceConnection
{
    private static readonly ILogger Log = Serilog.Log.ForContext<AndroidZebraRfidServiceConnectionManager>();

    private IRFIDDeviceInterface rfidDeviceInterface;

    /// <summary>
    /// Set to true once an interface is wired up, or to false when no connection route applies.
    /// Start awaits this value.
    /// </summary>
    private TaskCompletionSource<bool> Started;

    private AndroidZebraRfidDeviceCallBack androidZebraRfidDeviceCallBack;
    private PeripheralGroup currentPeripheralGroup;

    private Intent serviceIntent;

    public void ArrangePermission(MainPage mainPage)
    {
    }

    public async Task Start(CancellationToken cancellationToken)
    {
        Started = new TaskCompletionSource<bool>();

        Log.Information($"Running {nameof(AndroidZebraRfidServiceConnectionManager)}...");

        var packageName = string.Empty;
        var type = typeof(IRFIDDeviceInterface);
        if (type.Namespace is not null)
        {
            // The service name is the interface's namespace in lower case, followed by a dot and
            // the type name. It stays empty if the type has no namespace.
            packageName = type.Namespace.ToLower() + "." + type.Name;
        }

        if (DeviceInformation.ZebraModel.Equals(ZebraModel.Tc20))
        {
            serviceIntent = new Intent(packageName);
            serviceIntent.SetClassName("com.zebra.rfid.rfidmanager", "com.zebra.rfid.rfidmanager.RFIDService");
            // The bind is asynchronous: the interface arrives later in OnServiceConnected, and
            // that call is what completes Started.
            var serviceBound = Application.Context.BindService(serviceIntent, this, Bind.AutoCreate);
            Log.Information("Service bound: {ServiceBound}", serviceBound);
            if (!serviceBound)
            {
                // Cleared so that Run does not unbind a service that was never bound, and so that
                // the check below treats the start as failed.
                serviceIntent = null;
            }
        }
        else if(DeviceInformation.ZebraModel.Equals(ZebraModel.Mc33))
        {
            var serviceManagerClass = Class.ForName("android.os.ServiceManager");
            // Calls ServiceManager.getService through reflection, using the built name as the
            // service name.
            var obj = serviceManagerClass.GetMethod("getService", new[] { Class.FromType(typeof(Java.Lang.String)) })
                .Invoke(serviceManagerClass, new Object[] { new Java.Lang.String(packageName) });
            if (obj == null)
            {
                this.rfidDeviceInterface = null;
            }

            var ibinder = obj.JavaCast<IBinder>();
            this.rfidDeviceInterface = IRFIDDeviceInterfaceStub.AsInterface(ibinder);
            
            // This route gets the interface synchronously, so the wiring happens here rather than
            // in a callback.
            RfidDeviceInterfaceChanged();
        }

        // On other models, or after a failed bind, nothing else would complete Started. Setting it
        // to false here lets Start finish.
        if (rfidDeviceInterface is null && serviceIntent is null)
        {
            Started.TrySetResult(false);
        }

        // If the token is cancelled before Started completes, the wait ends with
        // OperationCanceledException.
        await Started.Task.WaitAsync(cancellationToken);
        Log.Information($"{nameof(AndroidZebraRfidServiceConnectionManager)} started");
    }

    public async Task Run(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Cancelling ends the delay with an exception, which is swallowed; the loop
                // condition then exits.
                await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
        }
        
        Log.Information($"Stopping {nameof(AndroidZebraRfidServiceConnectionManager)}...");

        if (rfidDeviceInterface != null)
        {
            rfidDeviceInterface.Unbind();
            rfidDeviceInterface = null;
            
            // With the interface now null, this raises OnDetached for the current group and
            // disposes the callback object.
            RfidDeviceInterfaceChanged();
        }
            
        Log.Information("Unbinding service...");
        if (serviceIntent != null)
        {
            // serviceIntent is non-null only after a successful bind on the TC20 route.
            Application.Context.UnbindService(this);
        }
        
        Log.Information($"{nameof(AndroidZebraRfidServiceConnectionManager)} stopped");
    }
        
    public void OnServiceConnected(ComponentName name, IBinder service)
    {                
        Serilog.Log.Information("Service connected: {ServiceName}", name.ClassName);
        rfidDeviceInterface = IRFIDDeviceInterfaceStub.AsInterface(service);
        RfidDeviceInterfaceChanged();    
    }

    private void RfidDeviceInterfaceChanged()
    {
        if (rfidDeviceInterface is not null)
        {
            // A fresh callback is created each time an interface appears. Its handler is attached
            // before the listener is registered with the service.
            androidZebraRfidDeviceCallBack = new AndroidZebraRfidDeviceCallBack();
            androidZebraRfidDeviceCallBack.OnStatusChangedReceived += (status, readerName) =>
            {
                Log.Information("Status changed received (Status {Status} for reader {Reader})", status, readerName);

                if (string.IsNullOrEmpty(readerName))
                {
                    return;
                }

                currentPeripheralGroup = GetPeripheralGroupByReader(readerName);
                // Status 0 raises detach and 1 raises attach; any other status is only logged.
                if (status == 0)
                {
                    this.OnDetached?.Invoke(currentPeripheralGroup);
                }
                else if (status == 1)
                {
                    this.OnAttached?.Invoke(currentPeripheralGroup);
                }
            };
            rfidDeviceInterface.AddDataListener(androidZebraRfidDeviceCallBack);
            rfidDeviceInterface.RegisterProcessDeath(new global::Android.OS.Binder());
            rfidDeviceInterface.SetLedBlinkEnable(true);
            
            currentPeripheralGroup = GetCurrentPeripheralGroup();
            // Started completes before the attach check, so Start succeeds even when no reader is
            // present yet.
            Started.TrySetResult(true);
            
            if (currentPeripheralGroup is not null)
            {
                OnAttached?.Invoke(currentPeripheralGroup);    
            }

            return;
        }

        // Reached when the interface was lost: the last known group is reported as detached, then
        // the callback is released.
        if (currentPeripheralGroup is not null)
        {
            OnDetached?.Invoke(currentPeripheralGroup);
        }
            
        if(androidZebraRfidDeviceCallBack is not null)
        {
            androidZebraRfidDeviceCallBack.Dispose();
            androidZebraRfidDeviceCallBack = null;
        }
    }
    
    public void OnServiceDisconnected(ComponentName name)
    {
        Serilog.Log.Information("Service disconnected: {ServiceName}", name.ClassName);
        rfidDeviceInterface = null;

        RfidDeviceInterfaceChanged();
    }

    private PeripheralGroup GetCurrentPeripheralGroup()
    {
        if (rfidDeviceInterface == null)
        {
            return null;
        }

        var availableReader = rfidDeviceInterface.GetAvailableReader();
        if (string.IsNullOrEmpty(availableReader))
        {
            return null;
        }

        return GetPeripheralGroupByReader(availableReader);
    }

    private PeripheralGroup GetPeripheralGroupByReader(string reader)
    {
        Log.Information("Available peripheral: {AvailablePeripheral}", reader);

        // The model is the first entry in list order that the reader name starts with. Names
        // matching no entry give no group.
        var knownModel =
            new List<string> {"MC3300R", "RFD2000"}.FirstOrDefault(reader.StartsWith);

        if (string.IsNullOrEmpty(knownModel))
        {
            return null;
        }
        
        // The serial is the reader name with the model removed; for example, "RFD2000ABC" becomes
        // "ABC".
        var serial = reader.Replace(knownModel, "");

        return new PeripheralGroup($"Zebra {knownModel}", serial, 100,
            PeripheralConnectionTypeEnum.Rfid)
        {
            Peripherals = new List<Peripheral>()
            {
                new Peripheral()
                {
                    // The peripheral carries the live interface and callback, so the handheld
                    // service talks to the reader over this same connection.
                    PeripheralType = typeof(ZebraHandheldPeripheralService),
                    TransportParameters = new AndroidZebraRfidManagerTransportParameters()
                    {
                        Address = "COM_PORT",
                        ReaderName = reader,
                        RfidDeviceInterface = rfidDeviceInterface,
                        AndroidZebraRfidDeviceCallBack = androidZebraRfidDeviceCallBack
                    }
                }
            }
        };
    }

    public List<PeripheralGroup> ListPeripheralGroups()
    {
        // This manager reports at most one group, the one last resolved from the service.
        if (currentPeripheralGroup is null)
        {
            return new List<PeripheralGroup>();
        }
        
        return new List<PeripheralGroup>()
        {
            currentPeripheralGroup
        };
    }

    public event Action<PeripheralGroup> OnDetached;
    public event Action<PeripheralGroup> OnAttached;
}
