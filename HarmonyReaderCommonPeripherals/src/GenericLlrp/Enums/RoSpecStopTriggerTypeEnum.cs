/*
 * Byte stop trigger types 0 to 2, with Null at 0.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum RoSpecStopTriggerTypeEnum : byte
{
    Null,
    Duration,
    GpiWithATimeoutValue
}
