/*
 * Start-reading operation for triggers whose RFID parameters ask to stop automatically; it keeps
 * the whole trigger and has DoNotDiscardOnDuplicate false.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class AutomaticStopOperation : PeripheralOperation
{
    public readonly ReadPointTrigger ReadPointTrigger;
    
    public AutomaticStopOperation(ReadPointTrigger readPointTrigger) : base(
        PeripheralOperationType.RfidStartReadingWithAutomaticStop, false, 12000)
    {
        ReadPointTrigger = readPointTrigger;
    }
}
