/*
 * Uint link frequencies whose values equal the frequency in hertz; for example, Lf160KHz is
 * 160000.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

public enum LinkFrequencyEnum : uint
{
    Lf160KHz = 160000,
    Lf256KHz = 256000,
    Lf320KHz = 320000
}
