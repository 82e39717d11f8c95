namespace HarmonyReaderCommon.Peripherals.Zebra.FxrRfid.Communication;

/// <summary>
/// Nested part of the reader's cloud configuration; no job reads or writes its content.
/// </summary>
public class ConfigData
{
}
