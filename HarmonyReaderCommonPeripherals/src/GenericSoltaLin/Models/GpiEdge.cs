/*
 * Byte edge selector: 0 falling, 1 rising and 2 both edges.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;

public enum GpiEdge : byte
{
    NegativeFallingEdge,
    PositiveRisingEdge,
    BothEdges
}
