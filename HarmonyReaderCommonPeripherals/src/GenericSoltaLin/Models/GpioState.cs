namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;

/// <summary>
/// State of one module GPIO pin as set or reported on the wire; Pin is 1-based.
/// </summary>
public class GpioState
{
    public byte Pin { get; set; }

    public bool State { get; set; }
}
