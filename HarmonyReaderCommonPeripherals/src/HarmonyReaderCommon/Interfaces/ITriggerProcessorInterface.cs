using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Interfaces;

/// <summary>
/// Every trigger reaches every OnTrigger listener (peripheral manager, metrics, observation filter).
/// </summary>
public interface ITriggerProcessorInterface
{
    public event Action<ReadPointTrigger> OnTrigger;
    public void Trigger(ReadPointTrigger trigger);
}
