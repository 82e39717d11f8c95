/*
 * Byte GPI direction: 0 is high to low and 1 is low to high.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;

public enum GpiDirection : byte
{
    FromHighToLow,
    FromLowToHigh
}
