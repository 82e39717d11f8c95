/*
 * Drives a barcode scanner over two TCP links: triggers are written to the base service's
 * transport, and results are read from a second connection to port 25250 on the same address.
 * Connect opens both links and starts ReceiveInBackground, which parses each line as value,type
 * and raises OnBarcodeRead or OnNoBarcodeRead. BarcodeRead and the receiver share
 * isCurrentlyReading and isCancelRequested, so BarcodeRead does not send a trigger while one is
 * pending. A one-shot 60-second timer, restarted on each received line, disconnects when the
 * result link goes silent, and the base class's Run then reconnects.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using HarmonyReaderCommon.Transport;
using ILogger = Serilog.ILogger;
using Log = Serilog.Log;

namespace HarmonyReaderCommon.Peripherals.Zebra.FsBarcode;

public class ZebraFsPeripheralService : GenericPeripheralService, IPeripheralBarcodeInterface
{
    private const string Trigger = "TRIGGER\n";
    private const string NoRead = "NOREAD";
    
    
    private static readonly ILogger Log = Serilog.Log.ForContext<ZebraFsPeripheralService>();
    
    /// <summary>
    /// Cancelled on disconnect and on keep-alive expiry to end the receive loop; a new one is
    /// created on each successful Connect.
    /// </summary>
    private CancellationTokenSource? backgroundReceiverCancellationTokenSource;
    private System.Timers.Timer? keepAliveCheckTimer;
    /// <summary>
    /// True from a sent trigger until the next non-blank result line, and reset on disconnect.
    /// </summary>
    private bool isCurrentlyReading;
    /// <summary>
    /// Set when BarcodeRead is called while a read is pending. The receiver then suppresses a
    /// NOREAD event for that read and sends a fresh trigger.
    /// </summary>
    private bool isCancelRequested;

    
    private EthernetTcpTransport? resultTransport; //result port
    
    public event Action? OnNoBarcodeRead;
    public event Action<BarcodeActionParameters>? OnBarcodeRead;

    public ZebraFsPeripheralService(ITransport transport) : base(transport)
    {
        // With AutoReset off, the watchdog fires once per restart, 60 seconds after the last
        // reset.
        keepAliveCheckTimer = new System.Timers.Timer();
        keepAliveCheckTimer.AutoReset = false;
        keepAliveCheckTimer.Interval = 60000;
        keepAliveCheckTimer.Elapsed += KeepAliveCheckTimerElapsed;
    }
    
    /// <summary>
    /// Succeeds only if both the command port and the result port open. If the result port fails,
    /// false is returned and Run's failure path disconnects the base transport. The transport
    /// parameters must be EthernetTcpTransportParameters, because the cast reads the address from
    /// them.
    /// </summary>
    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        if (Transport != null)
        {
            if (await base.Connect(cancellationToken)) //command port
            {
                resultTransport = new EthernetTcpTransport(new EthernetTcpTransportParameters
                {
                    Address = ((EthernetTcpTransportParameters)Transport.TransportParameters).Address,
                    Port = 25250 //result port
                });

                if (await resultTransport.Connect(cancellationToken))
                {
                    // The receiver and the watchdog start only after both links are up, and the
                    // receive loop runs without being awaited.
                    backgroundReceiverCancellationTokenSource = new CancellationTokenSource();
                    ResetKeepAliveTimer();
                    ReceiveInBackground(backgroundReceiverCancellationTokenSource.Token)
                        .SafeFireAndForget(e => Log.Error(e, "Exception in ReceiveInBackground"));
                    return true;
                }
            }
        }
        else
        {
            throw new NullReferenceException("Transport should not be null");
        }

        return false;
    }

    protected override async Task Disconnect(CancellationToken cancellationToken)
    {
        // Stops the watchdog; the next Connect starts it again.
        keepAliveCheckTimer!.Stop();
        backgroundReceiverCancellationTokenSource?.Cancel();
        // A read still pending gets no result on this connection, so the next trigger is sent.
        isCurrentlyReading = false;
        if (resultTransport != null)
            await resultTransport.Disconnect(cancellationToken);
        await base.Disconnect(cancellationToken);
    }
    
    
    /// <summary>
    /// Does nothing when not connected. During a pending read it only records the request, and the
    /// receiver sends the next trigger once the pending result arrives.
    /// </summary>
    public async Task BarcodeRead()
    {
        if (ConnectionState == ConnectionStateEnum.Connected)
        {
            if(isCurrentlyReading)
                isCancelRequested = true;
            else
                await TriggerBarcode();
        }
    }
    
    private async Task TriggerBarcode()
    {
        var trigger = Encoding.UTF8.GetBytes(Trigger);
        // Uses Run's token, so writes end when the service stops.
        await Transport!.WriteToTransmitChannel(trigger, RunCancellationToken);
        Log.Debug("TX: {Message}", Trigger);
        // Set only after the write succeeds, so a failed write leaves the flag clear.
        isCurrentlyReading = true;
    }
    
    
    /// <summary>
    /// Loops until its token is cancelled, logging every other exception and continuing. Example:
    /// "0123,EAN13" raises OnBarcodeRead with Ean13, "NOREAD,X" raises OnNoBarcodeRead, and a line
    /// whose value contains a comma splits into more than two parts and raises nothing.
    /// </summary>
    private async Task ReceiveInBackground(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                var line = await resultTransport!.ReadLineFromReceiveChannel('\n', cancellationToken);
                Log.Debug("RX: {Message}", line);
                if (!string.IsNullOrWhiteSpace(line))
                {
                    var parts = line.Split(',');
                    if (parts.Length == 2)
                    {
                        var value = parts[0];
                        var typeString = parts[1];
                        if (!value.Equals(NoRead))
                        {
                            var type = ConvertStringToBarcodeType(typeString);
                            OnBarcodeRead?.Invoke(new BarcodeActionParameters
                            {
                                Type = type,
                                Value = value
                            });
                        }
                        else
                        {
                            if (!isCancelRequested)
                                OnNoBarcodeRead?.Invoke();
                        }
                    }

                    // Any non-blank line ends the pending read and restarts the watchdog, even one
                    // that raised no event; blank lines do neither.
                    isCurrentlyReading = false;
                    if (isCancelRequested)
                    {
                        // Serves a deferred request now; the flag is cleared only after the
                        // trigger is written.
                        await TriggerBarcode();
                        isCancelRequested = false;
                    }

                    ResetKeepAliveTimer();
                }
            }
            catch (OperationCanceledException)
            {
                Log.Information("Operation canceled");
            }
            catch (ObjectDisposedException)
            {
                Log.Information("Connection disposed");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Exception in BackgroundReceiver");
            }
        }
    }

    private void ResetKeepAliveTimer()
    {
        keepAliveCheckTimer?.Stop();
        keepAliveCheckTimer?.Start();
    }
    
    /// <summary>
    /// Runs on a timer thread. While connected, it ends the receiver and blocks until Disconnect
    /// finishes, after which Run reconnects.
    /// </summary>
    private void KeepAliveCheckTimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
            return;

        Log.Warning("No message received in 60 seconds, disconnecting...");
        backgroundReceiverCancellationTokenSource?.Cancel();
        Disconnect()
            .Wait();
    }

    /// <summary>
    /// Unlisted or differently cased type names map to Undefined instead of failing.
    /// </summary>
    private static BarcodeType ConvertStringToBarcodeType(string barcodeTypeString)
    {
        BarcodeType barcodeType;
        switch (barcodeTypeString)
        {
            case "I25":
                barcodeType = BarcodeType.Interleaved2Of5;
                break;
            case "QRCODE":
                barcodeType = BarcodeType.QrCode;
                break;    
            case "EAN13":
                barcodeType = BarcodeType.Ean13;
                break;
            case "EAN128":
                barcodeType = BarcodeType.Ean128;
                break;                
            case "CODE128":
                barcodeType = BarcodeType.Code128;
                break;
            case "DATAMATRIX":
                barcodeType = BarcodeType.DataMatrix;
                break; 

            default:
                barcodeType = BarcodeType.Undefined;
                break;
        }
        return barcodeType;
    }
    
}
