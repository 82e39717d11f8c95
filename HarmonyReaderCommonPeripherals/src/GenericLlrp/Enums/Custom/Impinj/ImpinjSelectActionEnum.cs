/*
 * Eight byte select actions, 0 to 7, each naming one effect for matching tags and one for
 * non-matching tags.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

// ReSharper disable CommentTypo

public enum ImpinjSelectActionEnum : byte
{
    AssertSLOrA_DeassertSLOrB,
    AssertSLOrA_Noop,
    Noop_DeassertSLOrB,
    NegateSLOrABBA_Noop,
    DeassertSLOrB_AssertSLOrA,
    DeassertSLOrB_Noop,
    Noop_AssertSLOrA,
    Noop_NegateSLOrABBA
}
