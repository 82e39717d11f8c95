/*
 * Parameterless reboot request, created by FromTrigger for Reboot triggers.
 */
namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class RebootOperation : PeripheralOperation
{
    public RebootOperation() : base(
        PeripheralOperationType.Reboot, false, 12000)
    {
        
    }
}
