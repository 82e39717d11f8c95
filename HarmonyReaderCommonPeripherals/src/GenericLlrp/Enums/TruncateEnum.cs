/*
 * Int truncate choice 0 to 2, with Unspecified at 0 as the default value.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum TruncateEnum
{
    Unspecified,
    DoNotTruncate,
    Truncate
}
