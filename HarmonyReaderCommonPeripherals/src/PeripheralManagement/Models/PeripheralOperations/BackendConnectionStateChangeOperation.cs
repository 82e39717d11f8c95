/*
 * Reports the backend connection state as a flag, with DoNotDiscardOnDuplicate set and the default
 * 12000 assumed timeout.
 */
namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class BackendConnectionStateChangeOperation : PeripheralOperation
{
    public readonly bool Connected;
    
    public BackendConnectionStateChangeOperation(bool connected) : base(
        PeripheralOperationType.BackendConnectionStateChange, true, 12000)
    {
        Connected = connected;
    }
}
