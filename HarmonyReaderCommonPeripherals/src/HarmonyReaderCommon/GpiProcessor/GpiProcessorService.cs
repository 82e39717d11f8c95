/*
 * Turns GPI change actions into RFID start and stop triggers according to the configured GPIO
 * behaviour. The constructor subscribes to the action processor, and only GpiChange actions
 * carrying a non-null Gpi list reach OnGpiAction. Each reported port state is matched on port
 * number and level against the start and stop behaviours, and a match raises the corresponding
 * trigger. While ReaderCanBeDirectlyControlledByGpi is true every state is skipped, so no triggers
 * are raised.
 */
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyReaderCommon.Interfaces;
using Serilog;

namespace HarmonyReaderCommon.GpiProcessor;

public class GpiProcessorService : IDisposable, IGpiProcessorInterface
{
    private static readonly ILogger Log = global::Serilog.Log.ForContext<GpiProcessorService>();
    private IActionProcessorInterface ActionProcessor { get; }
    private ITriggerProcessorInterface TriggerProcessor { get; }
    private ISettingsInterface Settings { get; }

    /// <summary>
    /// Checked for each state on every action, so changing it takes effect on the next GPI change
    /// without resubscribing.
    /// </summary>
    public bool ReaderCanBeDirectlyControlledByGpi { get; set; }

    public GpiProcessorService(IActionProcessorInterface actionProcessor, ITriggerProcessorInterface triggerProcessor, ISettingsInterface settings)
    {
        ActionProcessor = actionProcessor;
        TriggerProcessor = triggerProcessor;
        Settings = settings;

        ActionProcessor.OnAction += action =>
        {
            if (action.Type == ReadPointActionType.GpiChange)
            {
                if (action.Gpi != null)
                {
                    OnGpiAction(action.Gpi);
                }
            }
        };

        Log.Information("GpiProcessorService started");
    }

    private void OnGpiAction(List<HarmonyCommon.Models.Readers.GpioState> gpi)
    {
        // Settings are read afresh on every action; missing settings or a missing behaviour ends
        // processing with no trigger raised.
        var behaviour = Settings?.Settings?.GpioBehaviour;

        if (behaviour == null)
        {
            return;
        }

        foreach (var gpiState in gpi)
        {
            if (ReaderCanBeDirectlyControlledByGpi)
            {
                // skip if the reader can be directly controlled by GPI
                continue;
            }

            if (behaviour.GpiStartReadingBehaviour != null)
            {
                var startBehaviour = behaviour.GpiStartReadingBehaviour;
                // A state matching both behaviours, e.g. start and stop both configured for port 1
                // at the same level, raises start and then stop.
                if (startBehaviour.PortNumber == gpiState.PortNumber && startBehaviour.Level == gpiState.Level)
                {
                    Log.Information("Executing RFID Start behaviour for GPI portNumber {PortNumber} state {State}", gpiState.PortNumber, gpiState.Level);

                    TriggerProcessor.Trigger(new ReadPointTrigger { Type = ReadPointTriggerType.RfidStartReading });
                }
            }

            if (behaviour.GpiStopReadingBehaviour != null)
            {
                var stopBehaviour = behaviour.GpiStopReadingBehaviour;
                if (stopBehaviour.Level == gpiState.Level && stopBehaviour.PortNumber == gpiState.PortNumber)
                {
                    Log.Information("Executing RFID Stop behaviour for GPI portNumber {PortNumber} state {State}", gpiState.PortNumber, gpiState.Level);

                    TriggerProcessor.Trigger(new ReadPointTrigger { Type = ReadPointTriggerType.RfidStopReading });
                }
            }
        }
    }

    public void Dispose()
    {
        Log.Information("GpiProcessorService disposed");
    }
}
