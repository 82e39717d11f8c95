using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyReaderCommon.Interfaces;
using Serilog;

namespace HarmonyReaderCommon.TriggerProcessor;

/// <summary>
/// Hands every trigger to all OnTrigger listeners; a throwing listener is logged and does not stop
/// the others.
/// </summary>
public class TriggerProcessorService : ITriggerProcessorInterface
{
    private static readonly ILogger Log = Serilog.Log.ForContext<TriggerProcessorService>();

    public event Action<ReadPointTrigger> OnTrigger;

    public void Trigger(ReadPointTrigger trigger)
    {
        Log.Information("Trigger {Type}", trigger.Type);
        foreach (var handler in OnTrigger?.GetInvocationList() ?? [])
        {
            try
            {
                ((Action<ReadPointTrigger>)handler)(trigger);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Exception in invoking 'OnTrigger'");
            }
        }
    }
}
