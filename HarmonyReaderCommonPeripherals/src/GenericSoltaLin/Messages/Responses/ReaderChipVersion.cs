/*
 * Ushort chip version codes 1 to 3; 0 has no member.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses;

public enum ReaderChipVersion : ushort
{
    As3992 = 0x0001,
    As3993 = 0x0002,
    R2000 = 0x0003
}
