/*
 * Byte GPIO roles 0 to 6, with Output at 0 and Input at 1.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;

public enum GpioType : byte
{
    Output,
    Input,
    RfOnIndicator,
    RfidReadIndicator,
    Beeper,
    Antenna1Control,
    Antenna2Control
}
