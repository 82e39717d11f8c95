/*
 * Byte field-of-view choices for Impinj direction, where 0 lets the reader choose.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjDirectionFieldOfViewEnum : byte
{
    ReaderSelected,
    Wide,
    Narrow
}
