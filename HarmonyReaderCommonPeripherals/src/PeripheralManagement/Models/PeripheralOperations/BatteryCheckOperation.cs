/*
 * Parameterless battery check request with DoNotDiscardOnDuplicate false and the 12000 assumed
 * timeout.
 */
namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class BatteryCheckOperation : PeripheralOperation
{
    public BatteryCheckOperation() : base(
        PeripheralOperationType.BatteryCheck, false, 12000)
    {
        
    }
}
