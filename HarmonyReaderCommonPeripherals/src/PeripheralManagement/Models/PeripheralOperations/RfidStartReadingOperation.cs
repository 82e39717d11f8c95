/*
 * Starts RFID reading with only the RFID parameters of a trigger, which may be null; the
 * automatic-stop case uses AutomaticStopOperation instead.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class RfidStartReadingOperation : PeripheralOperation
{
    public readonly RfidTriggerParameters RfidTriggerParameters;

    public RfidStartReadingOperation(RfidTriggerParameters rfidTriggerParameters) : base(
        PeripheralOperationType.RfidStartReading, false, 12000)
    {
        RfidTriggerParameters = rfidTriggerParameters;
    }
}
