/*
 * Uint tari codes 1 and 2; the default value 0 has no member.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

public enum TariEnum : uint
{
    T12dot5Us = 0x01,
    T25Us = 0x02
}
