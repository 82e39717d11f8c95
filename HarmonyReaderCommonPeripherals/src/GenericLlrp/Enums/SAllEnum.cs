/*
 * Uint two-state field: No is 0 and All is 1.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum SAllEnum : uint
{
    No,
    All
}
