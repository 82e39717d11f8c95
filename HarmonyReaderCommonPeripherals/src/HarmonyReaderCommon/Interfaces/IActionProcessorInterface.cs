using HarmonyCommon.Models.ReadPoints.Actions;

namespace HarmonyReaderCommon.Interfaces;

/// <summary>
/// Every written action reaches every OnAction listener (local services and the backend).
/// </summary>
public interface IActionProcessorInterface
{
    public event Action<ReadPointAction> OnAction;
    public void WriteAction(ReadPointAction action);
}
