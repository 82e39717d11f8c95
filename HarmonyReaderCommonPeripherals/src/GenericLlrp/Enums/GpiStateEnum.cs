/*
 * LLRP GPI states; only High reads as a set level.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum GpiStateEnum : byte
{
    Low,
    High,
    Unknown
}
