/*
 * LLRP AISpec event type; only the end of an AISpec.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum AiSpecEventEventTypeEnum : byte
{
    EndOfAiSpec
}
