/*
 * Uint LLRP versions: LlrpV101 is 1 and LlrpV11 is 2; 0 has no member.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum VersionEnum : uint
{
    LlrpV101 = 1,
    LlrpV11
}
