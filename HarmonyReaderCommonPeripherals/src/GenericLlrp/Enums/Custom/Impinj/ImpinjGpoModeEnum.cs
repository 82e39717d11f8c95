/*
 * Ushort Impinj GPO modes 0 to 6 in declaration order, with Normal at 0 and Pulsed at 1.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjGpoModeEnum : ushort
{
    Normal,
    Pulsed,
    ReaderOperationalStatus,
    LlrpConnectionStatus,
    ReaderInventoryStatus,
    NetworkConnectionStatus,
    ReaderInventoryTagsStatus
}
