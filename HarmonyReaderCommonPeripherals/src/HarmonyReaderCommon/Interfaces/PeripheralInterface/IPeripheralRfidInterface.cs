/*
 * Contract for an RFID reader peripheral: start and stop reading, access operations tied to a
 * trigger id, capability and enabled state, and events for observation batches, access results,
 * antenna status and charging refusals. By default it claims no automatic stop or auto-triggered
 * reading, and starting does nothing.
 */
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

public interface IPeripheralRfidInterface : IPeripheralInterface, IAsyncDisposable
{
    public bool SupportsAutomaticStop => false;
    public bool SupportsAutoTriggeredReading => false;

    public Task RfidStartReading()
    {
        return Task.CompletedTask;
    }

    public Task RfidStopReading();

    public Task RfidAccess(string triggerId, RfidAccessParameters rfidAccessParameters);

    public RfidCapabilities RfidCapabilities { get; }

    public bool RfidEnabled { get; }
    public event Action<DateTime, RfidEnabledParameters> OnRfidEnabledChanged;
    public event Action<AntennaConnectionStatus> OnAntennaConnectionStatusChange;

    /// <summary>
    /// Called for each batch of RFID observations.
    /// </summary>
    public event Action<List<ReadPointObservation>> OnObservations;
    public event Action<DateTime, string, RfidAccessResultParameters> OnRfidAccessResult;

    public event Action<DateTime, RfidStartReadingResultParameters> OnCannotStartReadingBecauseCharging;

    /// <summary>
    /// The default yields null rather than an empty list, so callers must treat null as no status
    /// available.
    /// </summary>
    public Task<List<AntennaConnectionStatus>> GetAntennaConnectionStatuses()
    {
        return Task.FromResult<List<AntennaConnectionStatus>>(null);
    }
}
