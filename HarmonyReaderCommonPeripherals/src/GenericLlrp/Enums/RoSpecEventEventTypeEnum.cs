/*
 * Byte RoSpec event types: 0 start, 1 end and 2 preemption.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum RoSpecEventEventTypeEnum : byte
{
    StartOfRoSpec,
    EndOfRoSpec,
    PreemptionOfRoSpec
}
