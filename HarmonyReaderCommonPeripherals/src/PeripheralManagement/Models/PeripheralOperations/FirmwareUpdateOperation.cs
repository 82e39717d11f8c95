/*
 * Requests a device firmware update for the given trigger, which it keeps whole; it sets
 * DoNotDiscardOnDuplicate and uses the 12000 assumed timeout.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class FirmwareUpdateOperation : PeripheralOperation
{
    public readonly ReadPointTrigger ReadPointTrigger;

    public FirmwareUpdateOperation(ReadPointTrigger readPointTrigger) : base(
        PeripheralOperationType.FirmwareUpdate, true, 12000)
    {
        ReadPointTrigger = readPointTrigger;
    }
}
