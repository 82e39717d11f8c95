/*
 * Provides a byte transport over a classic Bluetooth RFCOMM socket to one device, identified by
 * MAC address and service UUID. Connect resolves the device through the system adapter, opens and
 * connects the socket, and starts the background tasks only once the socket is connected and has
 * an input stream. BackgroundReceiver reads that stream in a loop and pushes each non-empty chunk
 * into the receive channel. WriteToTransport writes and flushes outgoing bytes. Disconnect runs
 * the base teardown before closing the streams and socket.
 */
using System.Runtime.CompilerServices;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Transport;
using Java.IO;
using Java.Lang;
using Serilog;
using Application = Android.App.Application;
using Context = Android.Content.Context;

namespace HarmonyApp.Platforms.Android.Transport;

using AndroidBluetoothAdapter = global::Android.Bluetooth.BluetoothAdapter;
using AndroidBluetoothDevice = global::Android.Bluetooth.BluetoothDevice;
using AndroidBluetoothManager = global::Android.Bluetooth.BluetoothManager;
using AndroidBluetoothSocket = global::Android.Bluetooth.BluetoothSocket;
using AndroidIOException = Java.IO.IOException;
using AndroidUuid = Java.Util.UUID;

public class AndroidBluetoothTransport : TransportBase<AndroidBluetoothTransport>, ITransport, IAsyncDisposable
{
    private readonly AndroidBluetoothAdapter? bluetoothAdapter;
    private readonly string macAddress;
    private readonly string uuid;
    private AndroidBluetoothDevice? bluetoothDevice;
    private AndroidBluetoothSocket? bluetoothSocket;

    /// <summary>
    /// Reports false until Connect has created a socket.
    /// </summary>
    public bool IsConnected => bluetoothSocket?.IsConnected ?? false;

    private static readonly ILogger Log = Serilog.Log.ForContext<AndroidBluetoothTransport>();

    public AndroidBluetoothTransport(AndroidBluetoothTransportParameters transportParameters) : base(transportParameters)
    {
        macAddress = transportParameters.MacAddress;
        uuid = transportParameters.Uuid;

        AndroidBluetoothManager? btManager = (AndroidBluetoothManager?)Application.Context.GetSystemService(Context.BluetoothService);
        // Null when the device offers no Bluetooth service; Connect then returns false because no
        // device can be resolved.
        bluetoothAdapter = btManager?.Adapter;
    }

    public async Task<bool> Connect(CancellationToken cancellationToken)
    {
        Log.Information("Connecting to macAddress {MacAddress} on UUID {Uuid}", macAddress, uuid);

        bluetoothDevice = bluetoothAdapter?.GetRemoteDevice(macAddress);
        if (bluetoothDevice is null)
        {
            Log.Error("Not possible to get bt device with macAddress {MacAddress}", macAddress);
            return false;
        }
        try
        {
            // Creating the socket does not connect it. A failure here, such as a malformed UUID
            // string or a Java IO error, is logged and reported as false.
            bluetoothSocket = bluetoothDevice.CreateRfcommSocketToServiceRecord(AndroidUuid.FromString(uuid));
        }
        catch (AndroidIOException ex)
        {
            Log.Information("Not possible to connect, maybe device is out of reach?: {Message}", ex.Message);
            return false;
        }
        catch (System.Exception ex)
        {
            Log.Error(ex, "Error in connecting socket");
            return false;
        }

        if (bluetoothSocket is not null)
        {
            try
            {
                // A failed connect surfaces as a Java IOException, which is logged as the device
                // being out of reach and reported as false.
                await bluetoothSocket.ConnectAsync();
            }
            catch (AndroidIOException ex)
            {
                Log.Information("Not possible to connect, maybe device is out of reach?: {Message}", ex.Message);
                return false;
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error in connecting socket");
                return false;
            }

            if (bluetoothSocket.IsConnected)
            {
                Log.Information("BT socket connected");
                // BackgroundReceiver throws when InputStream is null, so the background tasks
                // start only when the stream exists. Otherwise control falls through to the
                // not-connected return.
                if (bluetoothSocket.InputStream is not null)
                {
                    StartBackgroundTasks();
                    return true;
                }
            }

            Log.Warning("BT socket not connected");
            return false;
        }
        else
        {
            Log.Error("Socket is null");
            return false;
        }
    }

    protected override async Task BackgroundReceiver(CancellationToken cancellationToken)
    {
        if (bluetoothSocket?.InputStream is null)
        {
            throw new System.Exception("InputStream is null");
        }

        try
        {
            // Closing the stream on cancellation ends a read that is waiting inside ReadAsync, so
            // the loop can see the token instead of staying blocked.
            cancellationToken.Register(() =>
            {
                Log.Information("Closing stream...");
                bluetoothSocket.InputStream?.Close();
                Log.Information("Stream closed");
            });

            while (!cancellationToken.IsCancellationRequested)
            {
                // A fresh 1 MiB buffer is allocated for each read. The range below copies out only
                // the bytes read, so each chunk sent to the channel is its own array; a 12-byte
                // read yields a 12-byte array.
                var buffer = new byte[1024 * 1024];
                var count = await bluetoothSocket.InputStream.ReadAsync(buffer, 0, 1024 * 1024, cancellationToken);
                if (count != 0)
                {
                    var data = buffer[..count];
                    Log.Verbose("RX BT: {Data}", Convert.ToHexString(data));
                    await WriteToReceiveChannel(data);
                }
                else
                {
                    // A zero-length read is only logged, and the loop reads again.
                    Log.Information("Zero bytes received");
                }
            }
        }
        catch (System.IO.IOException ex)
        {
            Log.Information("Receiving in background was canceled due to IO Exception: {Message}", ex.Message);
            RaiseOnError();
        }
        catch (OperationCanceledException)
        {
            Log.Information("Receiving in background was canceled");
        }
        catch (System.Exception ex)
        {
            Log.Error(ex, "Error in receiving in background");
            RaiseOnError();
        }
    }

    /// <summary>
    /// Write errors are logged and swallowed, so callers see success. Only a missing output stream,
    /// before a successful Connect, throws.
    /// </summary>
    protected override async Task WriteToTransport(byte[] data, CancellationToken cancellationToken)
    {
        if (bluetoothSocket?.OutputStream is not null)
        {
            try
            {
                await bluetoothSocket.OutputStream.WriteAsync(data, cancellationToken);
                await bluetoothSocket.OutputStream.FlushAsync(cancellationToken);
                Log.Verbose("TX BT: {Data}", Convert.ToHexString(data));
            }
            catch (AndroidIOException e)
            {
                Log.Information("IOException while writing to stream: {Message}", e.Message);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Exception in writing to stream");
            }
        }
        else
        {
            Log.Error("Output stream not available");
            throw new System.Exception("Output stream not available");
        }
    }

    public override async Task Disconnect(CancellationToken cancellationToken)
    {
        // Base teardown runs first, then the streams and the socket are closed. Closing the input
        // stream also ends a read still pending in BackgroundReceiver.
        await base.Disconnect(cancellationToken);

        bluetoothSocket?.InputStream?.Close();
        bluetoothSocket?.OutputStream?.Close();
        bluetoothSocket?.Close();
    }

    /// <summary>
    /// Only disposes the socket; it does not close the streams or run the base teardown that
    /// Disconnect performs.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        bluetoothSocket?.Dispose();
        return ValueTask.CompletedTask;
    }
}
