/*
 * LLRP AISpec stop trigger types; the ROSpec builder uses Null.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum AiSpecStopTriggerTypeEnum : byte
{
    Null,
    Duration,
    GpiWithATimeoutValue,
    TagObservation
}
