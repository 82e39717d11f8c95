/*
 * Parameterless stop of RFID reading, created by FromTrigger for RfidStopReading triggers.
 */
namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class RfidStopReadingOperation : PeripheralOperation
{
    public RfidStopReadingOperation() : base(
        PeripheralOperationType.RfidStopReading, false, 12000)
    {
        
    }
}
