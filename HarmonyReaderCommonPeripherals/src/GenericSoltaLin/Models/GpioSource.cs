/*
 * Byte GPIO source: 0 pin, 1 tap sensor and 2 light sensor.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;

public enum GpioSource : byte
{
    Pin,
    TapSensor,
    LightSensor
}
