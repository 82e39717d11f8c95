/*
 * Parameterless NTP check request; FromTrigger never creates it.
 */
namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class NtpCheckOperation : PeripheralOperation
{
    public NtpCheckOperation() : base(
        PeripheralOperationType.NtpCheck, false, 12000)
    {
        
    }
}
