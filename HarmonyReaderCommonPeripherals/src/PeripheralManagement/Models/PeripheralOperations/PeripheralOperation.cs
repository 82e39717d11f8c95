/*
 * Base type for commands queued to a peripheral: each carries its operation type, a
 * DoNotDiscardOnDuplicate flag and an assumed timeout. Equality and hashing depend only on the
 * operation type, so two operations of the same type with different parameters compare equal.
 * FromTrigger turns a read point trigger into the matching subclass, or null when the trigger maps
 * to none.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class PeripheralOperation
{
    public PeripheralOperationType PeripheralOperationType { get; }
    public int AssumedTimeout { get; }
    public bool DoNotDiscardOnDuplicate { get; }
    
    protected PeripheralOperation(PeripheralOperationType peripheralOperationType, bool doNotDiscardOnDuplicate, int assumedTimeout = 12000)
    {
        PeripheralOperationType = peripheralOperationType;
        DoNotDiscardOnDuplicate = doNotDiscardOnDuplicate;
        AssumedTimeout = assumedTimeout;
    }
    
    public override string ToString()
    {
        return PeripheralOperationType.ToString();
    }

    public override int GetHashCode()
    {
        return PeripheralOperationType.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        // Compares hash codes only, so any object whose hash equals this operation type's hash
        // counts as equal.
        return obj != null && obj.GetHashCode().Equals(GetHashCode());
    }
    
    public static PeripheralOperation FromTrigger(ReadPointTrigger trigger)
    {
        switch (trigger.Type)
        {
            case ReadPointTriggerType.RfidStartReading:
                // Needs AutomaticallyStop to be exactly true; a null Rfid or false leads to a
                // plain start, which receives the Rfid parameters even when they are null.
                if (trigger.Rfid?.AutomaticallyStop == true)
                    return new AutomaticStopOperation(trigger);
                return new RfidStartReadingOperation(trigger.Rfid);

            case ReadPointTriggerType.RfidStopReading:
                return new RfidStopReadingOperation();

            case ReadPointTriggerType.RfidAccess:
                // Missing access parameters yield null rather than an operation.
                if (trigger.RfidAccess == null) return null;
                return new RfidAccessOperation(trigger);

            case ReadPointTriggerType.UpdateDeviceFirmware:
                return new FirmwareUpdateOperation(trigger);

            case ReadPointTriggerType.GpoChange:
                return new GpoChangeOperation(trigger);

            case ReadPointTriggerType.BarcodeRead:
                return new BarcodeStartReadingOperation(trigger);

            case ReadPointTriggerType.SoundPlay:
                return new SoundPlayOperation(trigger);

            case ReadPointTriggerType.Reboot:
                return new RebootOperation();

            case ReadPointTriggerType.SendState:
                return new GpiStateRetrievalOperation();

            case ReadPointTriggerType.RotateAntennas:
                return new RotateAntennasOperation(trigger.RotateAntennaParameters);

            // Unlisted trigger types also yield null, so callers must expect null.
            default:
                return null;
        }
    }
}
