/*
 * Changes GPO outputs as described by the kept trigger, with DoNotDiscardOnDuplicate set and the
 * 12000 assumed timeout.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class GpoChangeOperation : PeripheralOperation
{
    public readonly ReadPointTrigger ReadPointTrigger;

    public GpoChangeOperation(ReadPointTrigger readPointTrigger) : base(
        PeripheralOperationType.GpoChange, true, 12000)
    {
        ReadPointTrigger = readPointTrigger;
    }
}
