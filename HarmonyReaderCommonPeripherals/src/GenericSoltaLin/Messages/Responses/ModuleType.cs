/*
 * Ushort module type codes 1 to 4; 0 has no member.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses;

public enum ModuleType : ushort
{
    Nur05W = 0x0001,
    Nur05Wl = 0x0002,
    Nur05Wl2 = 0x0003,
    Nur10W = 0x0004
}
