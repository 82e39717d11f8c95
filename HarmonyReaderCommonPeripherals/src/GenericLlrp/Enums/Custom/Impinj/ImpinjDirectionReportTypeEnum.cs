/*
 * Byte direction report types: 0 entry, 1 update and 2 exit.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjDirectionReportTypeEnum : byte
{
    Entry,
    Update,
    Exit
}
