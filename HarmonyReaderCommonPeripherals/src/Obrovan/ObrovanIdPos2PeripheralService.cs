/*
 * Drives an ID POS 2 RFID device that exchanges JSON messages over the transport. Connect fixes
 * the capabilities at one antenna and one frequency regulation, sends an identify request and
 * starts BackgroundReceiver without awaiting it. The loop deserializes each line into
 * IdPos2Message and acts on the first non-null section in a fixed order: identification, error,
 * scan started, finalized transaction, stopped scan, scanned tag. Start and stop only write
 * commands; RfidEnabled and OnRfidEnabledChanged follow the device's confirmations, and each
 * scanned tag becomes one observation. All writes and the loop share one cancellation source,
 * which Disconnect cancels after sending a stop.
 */
using AsyncAwaitBestPractices;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Readers;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.Obrovan.Communication;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using Newtonsoft.Json;
using System.Text;
using ILogger = Serilog.ILogger;

namespace HarmonyReaderCommon.Peripherals.Obrovan;

public class ObrovanIdPos2PeripheralService:GenericPeripheralService, IPeripheralRfidInterface
{
    public event Action<DateTime, RfidEnabledParameters>? OnRfidEnabledChanged;
    /// <summary>
    /// Empty accessors discard subscribers, so this event and the two like it below never reach a
    /// handler.
    /// </summary>
    public event Action<AntennaConnectionStatus>? OnAntennaConnectionStatusChange { add { } remove { } }
    public event Action<List<ReadPointObservation>>? OnObservations;
    public event Action<DateTime, string, RfidAccessResultParameters>? OnRfidAccessResult { add { } remove { } }
    public event Action<DateTime, RfidStartReadingResultParameters>? OnCannotStartReadingBecauseCharging { add { } remove { } }
    public RfidCapabilities? RfidCapabilities { get; private set; }

    private static readonly ILogger Log = Serilog.Log.ForContext<ObrovanIdPos2PeripheralService>();
    /// <summary>
    /// Created in Connect and shared by every write and the receiver loop; it is unset before the
    /// first Connect.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource = null!;

    /// <summary>
    /// Commands are written as raw UTF-8 with no terminator added.
    /// </summary>
    private const string StartScanMessage = "{\"start_scan\":{}}";
    /// <summary>
    /// Stopping is sent as a finalize_transaction with status abort.
    /// </summary>
    private const string StopScanMessage = "{\"finalize_transaction\":{\"status\": \"abort\"}}";
    private const string IdentifyMessage = "{\"identify\":{}}";

    public bool RfidEnabled { get; private set; }
    public bool SupportsAutomaticStop => false;

    public ObrovanIdPos2PeripheralService(ITransport transport) : base(transport)
    {
    }

    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        if (!await base.Connect(cancellationToken))
        {
            return false;
        }
        cancellationTokenSource = new CancellationTokenSource();
        // Fixed values that match the single antenna number given to every observation.
        RfidCapabilities = new RfidCapabilities
        {
            AntennaCount = 1,
            SupportedFrequencyRegulations = [FrequencyRegulationEnum.Etsi302208_865]
        };

        await Transport.WriteToTransmitChannel(Encoding.UTF8.GetBytes(IdentifyMessage), cancellationTokenSource.Token);
        // SafeFireAndForget logs anything that escapes the loop's own catch blocks.
        BackgroundReceiver().SafeFireAndForget(ex => Log.Error(ex, "Exception in BackgroundReceiver"));
        return true;
    }
    
    protected override async Task Disconnect(CancellationToken cancellationToken)
    {
        // Sent before cancelling, since the write uses the token that is about to be cancelled.
        await RfidStopReading();
        cancellationTokenSource.Cancel();
        cancellationTokenSource.Dispose();
        await base.Disconnect(cancellationToken);
    }

    /// <summary>
    /// RfidEnabled is not changed here; it turns true only when scan_started arrives.
    /// </summary>
    public async Task RfidStartReading()
    {
        Log.Information("Sending start reading request, {StartScanMessage}", StartScanMessage);
        await Transport.WriteToTransmitChannel(Encoding.UTF8.GetBytes(StartScanMessage), cancellationTokenSource.Token);
        
    }
    public async Task RfidStopReading()
    {
        Log.Information("Sending stop reading request, {StopScanMessage}", StopScanMessage);
        await Transport.WriteToTransmitChannel(Encoding.UTF8.GetBytes(StopScanMessage), cancellationTokenSource.Token);
    }

    /// <summary>
    /// Completes at once without sending anything.
    /// </summary>
    public Task RfidAccess(string triggerId, RfidAccessParameters rfidAccessParameters)
    {
        return Task.CompletedTask;
    }

    private async Task BackgroundReceiver()
    {
        while (!cancellationTokenSource.IsCancellationRequested)
        {
            try
            {
                var message = await Transport.ReadLineFromReceiveChannel(cancellationToken: cancellationTokenSource.Token);
                // Text that deserializes to null throws on the next line; the general catch logs
                // it and the loop goes on.
                var idPosMessage = JsonConvert.DeserializeObject<IdPos2Message>(message);
                if (idPosMessage!.Identification != null)
                {
                    Log.Information("Connected to ID POS 2 with device name: {DeviceName}, MacAddress {MacAddress} and system ID: {SystemId}",
                        idPosMessage.Identification.DeviceName, idPosMessage.Identification.MacAddress, idPosMessage.Identification.SystemId);
                }
                else if (idPosMessage.Error is {Code: not -9})
                {
                    if (idPosMessage.Error.Code == -10)
                    {
                        // For code -10 an abort is sent before the warning is logged.
                        await RfidStopReading();
                    }
                    Log.Warning("Error receive from ID POS 2, Code: {Error} {Description}", idPosMessage.Error.Code, idPosMessage.Error.Description);
                }
                else if (idPosMessage.ScanStarted != null)
                {
                    // Handlers run before RfidEnabled changes, so they still see the old value.
                    OnRfidEnabledChanged?.Invoke(idPosMessage.ScanStarted.Timestamp, new RfidEnabledParameters{Enabled = true});
                    RfidEnabled = true;
                }
                else if (idPosMessage.FinalizedTransaction != null)
                {
                    OnRfidEnabledChanged?.Invoke(idPosMessage.FinalizedTransaction.Timestamp, new RfidEnabledParameters{Enabled = false});
                    RfidEnabled = false;
                }
                else if (idPosMessage.StoppedScan != null)
                {
                    // A stop reported by the device is answered with an abort before reading is
                    // reported off.
                    await RfidStopReading();
                    OnRfidEnabledChanged?.Invoke(idPosMessage.StoppedScan.Timestamp, new RfidEnabledParameters{Enabled = false});
                    RfidEnabled = false;
                }
                else if (idPosMessage.ScannedTag != null)
                {
                    // One observation per message, always on antenna 1.
                    OnObservations?.Invoke([
                        new ReadPointObservation
                        {
                            Antenna = 1,
                            Epc = new Epc(idPosMessage.ScannedTag.EpcHex),
                            Timestamp = idPosMessage.ScannedTag.Timestamp
                        }
                    ]);
                }
                else
                {
                    Log.Information("Other message received: {Message}", message);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the loop; any other error is logged and reading continues.
                Log.Information("BackgroundReceiver cancelled");
                break;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Something went wrong in the BackgroundReceiver");
            }
        }
    }
}
