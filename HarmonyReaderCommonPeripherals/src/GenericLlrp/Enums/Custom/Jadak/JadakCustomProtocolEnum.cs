/*
 * Byte Jadak protocol codes 1 to 5, counting up from Gen2; 0 has no member.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Jadak;

public enum JadakCustomProtocolEnum : byte
{
    Gen2 = 1,
    Iso180006b,
    Ipx64,
    Ipx256,
    Ata
}
