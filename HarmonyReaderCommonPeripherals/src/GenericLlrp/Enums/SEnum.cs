/*
 * Uint two-state field: Sl is 0 and NotSl is 1.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum SEnum : uint
{
    Sl,
    NotSl
}
