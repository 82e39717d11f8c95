using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyReaderCommon.Interfaces;
using Serilog;

namespace HarmonyReaderCommon.ActionProcessor;

/// <summary>
/// Hands every written action to all OnAction listeners; a throwing listener is logged and does not
/// reach the writer.
/// </summary>
public class ActionProcessorService : IActionProcessorInterface
{
    private static readonly ILogger Log = Serilog.Log.ForContext<ActionProcessorService>();

    public event Action<ReadPointAction> OnAction;

    public void WriteAction(ReadPointAction action)
    {
        Log.Information("Action {Type}", action.Type);
        foreach (var handler in OnAction?.GetInvocationList() ?? [])
        {
            try
            {
                ((Action<ReadPointAction>)handler)(action);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Exception in invoking 'OnAction'");
            }
        }
    }
}
