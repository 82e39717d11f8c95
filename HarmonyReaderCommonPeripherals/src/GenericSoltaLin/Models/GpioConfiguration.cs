namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;

/// <summary>
/// Configuration of one module GPIO pin; Pin is 1-based.
/// </summary>
public class GpioConfiguration
{
    public byte Pin { get; set; }

    public bool Enabled { get; set; }

    public GpioType Type { get; set; }

    public GpiEdge Edge { get; set; }

    public GpiAction Action { get; set; }
}
