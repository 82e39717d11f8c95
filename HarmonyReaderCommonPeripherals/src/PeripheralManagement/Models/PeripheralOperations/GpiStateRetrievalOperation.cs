/*
 * Parameterless request for GPI states; FromTrigger creates it for SendState triggers.
 */
namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class GpiStateRetrievalOperation : PeripheralOperation
{
    public GpiStateRetrievalOperation() : base(
        PeripheralOperationType.GpiRetrieval, false, 12000)
    {
        
    }
}
