/*
 * Byte start trigger types 0 to 3, with Null at 0.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum RoSpecStartTriggerTypeEnum : byte
{
    Null,
    Immediate,
    Periodic,
    Gpi
}
