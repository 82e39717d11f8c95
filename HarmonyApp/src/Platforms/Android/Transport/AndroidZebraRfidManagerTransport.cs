/*
 * Wraps a Zebra RFID device interface so the shared transport base can exchange text lines with it
 * as bytes. Strings from the SDK callback get CR LF appended, are ASCII-encoded and written to the
 * base's receive channel. Outgoing bytes are ASCII-decoded and passed to the interface's Write.
 * Connect uses the configured address and starts the base's background tasks only on success.
 * Disconnect stops the base, detaches the callback handler and disconnects the interface.
 */
using System.Text;
using Android.Content;
using Android.Hardware.Usb;
using Com.Zebra.Rfid.Api3;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Transport;

namespace HarmonyApp.Platforms.Android.Transport;

public class AndroidZebraRfidManagerTransport : TransportBase<AndroidZebraRfidManagerTransport>, ITransport
{
    private static readonly ILogger Log = Serilog.Log.ForContext<AndroidZebraRfidManagerTransport>();
    private readonly IRFIDDeviceInterface rfidDeviceInterface;

    private AndroidZebraRfidDeviceCallBack androidZebraRfidDeviceCallBack;


    private readonly string address;

    public bool IsConnected { get; private set; }

    public AndroidZebraRfidManagerTransport(AndroidZebraRfidManagerTransportParameters transportParameters) :
        base(transportParameters)
    {
        address = transportParameters.Address;
        rfidDeviceInterface = transportParameters.RfidDeviceInterface;
        // Both the interface and the callback must be supplied, and a missing one fails
        // construction.
        if (rfidDeviceInterface == null)
        {
            throw new NullReferenceException("ZebraRfidDeviceInterface is null");
        }

        androidZebraRfidDeviceCallBack = transportParameters.AndroidZebraRfidDeviceCallBack;
        if (androidZebraRfidDeviceCallBack == null)
        {
            throw new NullReferenceException("AndroidZebraRfidDeviceCallBack is null");
        }

        androidZebraRfidDeviceCallBack.OnDataReceived += OnDataReceived;
    }

    private void OnDataReceived(string data)
    {
        // For example, "abc" becomes the five bytes 61 62 63 0D 0A.
        var bytes = Encoding.ASCII.GetBytes(data + "\r\n");
        // Not awaited; the continuation logs the line and any fault.
        WriteToReceiveChannel(bytes).ContinueWith(t =>
        {
            Log.Debug("RX ZebraRfidManager: {Data}", data);
            if (t.IsFaulted)
            {
                Log.Error(t.Exception ?? new Exception(), "Exception in WriteToReceiveChannel");
            }
        });
    }

    /// <summary>
    /// No receive loop is needed because the callback pushes data in.
    /// </summary>
    protected override Task BackgroundReceiver(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }


    protected override Task WriteToTransport(byte[] data, CancellationToken token)
    {
        var value = Encoding.ASCII.GetString(data);
        rfidDeviceInterface.Write(value);
        Log.Debug("TX ZebraRfidManager: {Data}", value);
        return Task.CompletedTask;
    }


    public Task<bool> Connect(CancellationToken cancellationToken)
    {
        Log.Information("Connecting to address {Address}", address);

        // Removing before adding keeps exactly one handler attached, even though the constructor
        // already subscribed. It also re-attaches the handler after Disconnect removed it.
        androidZebraRfidDeviceCallBack.OnDataReceived -= OnDataReceived;
        androidZebraRfidDeviceCallBack.OnDataReceived += OnDataReceived;

        // IsConnected comes only from the interface's return value and is cleared only by
        // Disconnect or DisposeAsync.
        IsConnected = rfidDeviceInterface.Connect(address);

        if (!IsConnected)
        {
            Log.Warning("Not connected");
        }
        else
        {
            StartBackgroundTasks();
            Log.Information("Connected");
        }

        return Task.FromResult(IsConnected);
    }

    public override async Task Disconnect(CancellationToken cancellationToken)
    {
        await base.Disconnect(cancellationToken);

        Log.Information("Disconnecting...");
        IsConnected = false;
        if (androidZebraRfidDeviceCallBack != null)
        {
            androidZebraRfidDeviceCallBack.OnDataReceived -= OnDataReceived;
        }

        rfidDeviceInterface.Disconnect();
        Log.Information("Disconnected");
    }


    public ValueTask DisposeAsync()
    {
        IsConnected = false;
        // Disposes the interface passed in through the parameters, although this transport did not
        // create it.
        rfidDeviceInterface?.Dispose();
        return ValueTask.CompletedTask;
    }
}
