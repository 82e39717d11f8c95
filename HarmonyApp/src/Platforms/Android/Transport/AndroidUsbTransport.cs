/*
 * Connects to one USB serial device, chosen by its Android device id, and moves bytes between it
 * and the shared transport base. Connect probes the attached USB devices and takes the first port
 * of the matching driver. It then asks for permission, opens an I/O manager at 115200 baud with 8
 * data bits, no parity and one stop bit, and starts the base's background tasks. Incoming data is
 * pushed in by the manager's DataReceived event, and writes go straight to the port. Disconnect
 * lets the base stop first, then closes the port and the manager.
 */
using Android.App;
using Android.Hardware.Usb;
using Hoho.Android.UsbSerial.Driver;
using Hoho.Android.UsbSerial.Extensions;
using Hoho.Android.UsbSerial.Util;
using HarmonyApp.Platforms.Android.ConnectionManagers;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Transport;
using System.IO;

namespace HarmonyApp.Platforms.Android.Transport;

public class AndroidUsbTransport : TransportBase<AndroidUsbTransport>, ITransport

{
    private static readonly ILogger Log = Serilog.Log.ForContext<AndroidUsbTransport>();
    private UsbSerialPort serialPort;
    private readonly UsbManager usbManager;
    private SerialInputOutputManager serialInputOutputManager;

    private readonly int deviceId;

    /// <summary>
    /// False before Connect creates the manager and after Disconnect sets it to null.
    /// </summary>
    public bool IsConnected => serialInputOutputManager?.IsOpen ?? false;

    public AndroidUsbTransport(AndroidUsbTransportParameters transportParameters) : base(transportParameters)
    {
        deviceId = transportParameters.DeviceId;
        // Zero is rejected, so parameters whose DeviceId was never set fail at construction
        // instead of at Connect.
        if (deviceId == 0)
        {
            throw new System.NullReferenceException("DeviceId should not be default");
        }

        usbManager = (UsbManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.UsbService);
    }

    public async Task<bool> Connect(CancellationToken cancellationToken)

    {
        try
        {
            // Only devices returned by the connection manager's probe are considered, and the
            // first whose id equals deviceId is used.
            var port = AndroidUsbConnectionManager.ProbeUsbDevices(usbManager)
                .FirstOrDefault(u => u.Driver.Device.DeviceId == deviceId);
            if (port == null)
            {
                Log.Error("Usb device not found");
                return false;
            }

            // Only the driver's first port is used.
            serialPort = port.Driver.Ports.FirstOrDefault();
            if (serialPort == null)
            {
                Log.Error("Serial port not found");
                return false;
            }

            // If permission is denied or the manager fails to open, control falls through to
            // return false; serialPort is already assigned, so a later Disconnect still closes it.
            if (await usbManager.RequestPermissionAsync(serialPort.Driver.Device, global::Android.App.Application.Context))
            {
                Log.Information("Permission granted");
                serialInputOutputManager = new SerialInputOutputManager(serialPort)
                {
                    BaudRate = 115200,
                    DataBits = 8,
                    StopBits = StopBits.One,
                    Parity = Parity.None
                };
                // The handlers are attached before Open, so they are in place before the manager
                // starts reading.
                serialInputOutputManager.DataReceived += SerialIoManager_DataReceived;
                serialInputOutputManager.ErrorReceived += SerialInputOutputManager_ErrorReceived;

                serialInputOutputManager.Open(usbManager, 4096);
                if (serialInputOutputManager.IsOpen)
                {
                    Log.Information("USB transport set up successfully");
                    StartBackgroundTasks();
                    return true;
                }
            }
        }
        catch (IOException ioException)
        {
            // An IOException is logged at information level only, and the method still returns
            // false.
            Log.Information("IOException in setting up USB transport: {Message}", ioException.Message);
        }
        catch (System.Exception ex)
        {
            Log.Error(ex, "Error in setting-up USB transport");
        }

        return false;
    }

    public override async Task Disconnect(CancellationToken cancellationToken)
    {
        Log.Information("Disconnecting...");

        await base.Disconnect(cancellationToken);

        // Each close step has its own try block, so a failure while closing the port does not stop
        // the manager from being closed and disposed.
        try
        {
            serialPort?.Close();
        }
        catch (IOException ioException)
        {
            Log.Information("IOException: {Message}", ioException.Message);
        }
        catch (NullReferenceException)
        {
            Log.Information("NullReferenceException in serialPort");
        }
        catch (System.Exception ex)
        {
            Log.Information("Error in closing serialPort: {Message}", ex.Message);
        }

        Log.Information("SerialPort closed");

        if (serialInputOutputManager != null)
        {
            try
            {
                serialInputOutputManager?.Close();
                serialInputOutputManager?.Dispose();
                // Nulling the field makes IsConnected report false.
                serialInputOutputManager = null;
            }
            catch (IOException ioException)
            {
                Log.Information("IOException in serialInputOutputManager: {Message}", ioException.Message);
            }
            catch (NullReferenceException)
            {
                Log.Information("NullReferenceException in serialInputOutputManager");
            }

            Log.Information("SerialInputOutputManager closed and disposed");
        }
    }

    private void SerialInputOutputManager_ErrorReceived(object sender,
        System.UnhandledExceptionEventArgs unhandledExceptionEventArgs)
    {
        // A NullReferenceException from the manager is treated as the reader having gone away, so
        // it is logged without raising the base's error notification.
        if (unhandledExceptionEventArgs.ExceptionObject is NullReferenceException)
        {
            Log.Information("Reader disappeared (null reference exception in SerialInputOutputManager)");
            return;
        }

        Log.Error((System.Exception)unhandledExceptionEventArgs.ExceptionObject, "Error in serialInputOutputManager");
        RaiseOnError();
    }

    private void SerialIoManager_DataReceived(object sender, SerialDataReceivedArgs dataReceivedArgs)
    {
        try
        {
            var data = dataReceivedArgs.Data;
            // The write is not awaited, so the event handler returns at once. The continuation
            // logs the bytes as hex, for example {0x01, 0xAB} as "01AB", and reports a faulted
            // write.
            WriteToReceiveChannel(data).ContinueWith(t =>
            {
                Log.Verbose("RX USB: {Data}", Convert.ToHexString(data));
                if (t.IsFaulted)
                {
                    Log.Error(t.Exception ?? new Exception(), "Exception in WriteToReceiveChannel");
                }
            });
        }
        catch (System.Exception ex)
        {
            Log.Error(ex, "Error in OnDataReceived");
        }
    }


    /// <summary>
    /// No receive loop is needed because SerialIoManager_DataReceived pushes data in.
    /// </summary>
    protected override Task BackgroundReceiver(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    protected override Task WriteToTransport(byte[] data, CancellationToken cancellationToken)
    {
        try
        {
            // A cancelled write is skipped without throwing.
            if (cancellationToken.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }
            // Waits up to a 500 millisecond timeout; an IOException is logged and rethrown to the
            // caller.
            serialPort.Write(data, 500);
            Log.Verbose("TX USB: {Data}", Convert.ToHexString(data));
        }
        catch (IOException ioException)
        {
            Log.Information("IOException in WriteToTransport: {Message}", ioException.Message);
            throw;
        }

        return Task.CompletedTask;
    }

    public ValueTask DisposeAsync()
    {
        return ValueTask.CompletedTask;
    }
}
