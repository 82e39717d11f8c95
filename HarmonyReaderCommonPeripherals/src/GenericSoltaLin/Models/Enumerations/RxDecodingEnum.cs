/*
 * Int decoding codes in which Unknown and Fm0 are both 0, so they compare equal.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

public enum RxDecodingEnum : int
{
    Unknown = 0x00,
    Fm0 = 0x00,
    M2 = 0x01,
    M4 = 0x02,
    M8 = 0x03
}
