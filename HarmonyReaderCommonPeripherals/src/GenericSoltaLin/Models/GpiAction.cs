namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;

/// <summary>
/// Byte GPI actions 0 to 3, with Nop at 0.
/// </summary>
public enum GpiAction : byte
{
    Nop,
    Notify,
    ScanSingleTag,
    Inventory
}
