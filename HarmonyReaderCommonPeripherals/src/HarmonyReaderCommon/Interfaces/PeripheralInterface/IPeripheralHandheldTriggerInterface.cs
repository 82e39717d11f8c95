/*
 * Peripheral with a handheld trigger, raising an event with HandheldTriggerParameters for each
 * trigger.
 */
using HarmonyCommon.Models.ReadPoints.Actions;

namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

public interface IPeripheralHandheldTriggerInterface : IPeripheralInterface
{
    public event Action<HandheldTriggerParameters> OnHandheldTrigger;
}
