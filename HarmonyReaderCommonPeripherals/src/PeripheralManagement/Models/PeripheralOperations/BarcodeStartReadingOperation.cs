/*
 * Starts barcode reading for the given trigger, which it keeps whole; DoNotDiscardOnDuplicate is
 * false and the assumed timeout is 12000.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class BarcodeStartReadingOperation : PeripheralOperation
{
    public readonly ReadPointTrigger ReadPointTrigger;

    public BarcodeStartReadingOperation(ReadPointTrigger readPointTrigger) : base(
        PeripheralOperationType.BarcodeStartReading, false, 12000)
    {
        ReadPointTrigger = readPointTrigger;
    }
}
