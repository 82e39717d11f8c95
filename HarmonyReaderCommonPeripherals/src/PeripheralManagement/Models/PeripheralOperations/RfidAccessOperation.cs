/*
 * Runs an RFID access for the kept trigger; FromTrigger creates it only when the trigger has
 * access parameters.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class RfidAccessOperation : PeripheralOperation
{
    public readonly ReadPointTrigger ReadPointTrigger;

    public RfidAccessOperation(ReadPointTrigger readPointTrigger) : base(
        PeripheralOperationType.RfidAccess, true, 12000)
    {
        ReadPointTrigger = readPointTrigger;
    }
}
