namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin;

/// <summary>
/// A SoltaLin command value out of range, or a reply the module rejected.
/// </summary>
public class SoltaLinException : Exception
{
    public SoltaLinException(string message) : base(message)
    {
    }
}
