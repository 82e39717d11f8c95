namespace HarmonyCommon.Models.Readers;

/// <summary>
/// The level of one GPI or GPO port.
/// </summary>
public class GpioState
{
    public GpioState() { }
    public GpioState(int portNumber, bool level)
    {
        PortNumber = portNumber;
        Level = level;
    }

    public int PortNumber { get; set; }
    public bool Level { get; set; }
}
