/*
 * Plays a sound described by the kept trigger; DoNotDiscardOnDuplicate is false and the assumed
 * timeout is 12000.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class SoundPlayOperation : PeripheralOperation
{
    public readonly ReadPointTrigger ReadPointTrigger;

    public SoundPlayOperation(ReadPointTrigger readPointTrigger) : base(
        PeripheralOperationType.SoundPlay, false, 12000)
    {
        ReadPointTrigger = readPointTrigger;
    }
}
