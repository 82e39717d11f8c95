/*
 * Six byte actions for state-unaware filtering, 0 to 5, each pairing an effect on matching tags
 * with one on non-matching tags.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum StateUnawareActionEnum : byte
{
    MatchingSelectNonMatchingUnselect,
    MatchingSelectNonMatchingDoNothing,
    MatchingDoNothingNonMatchingUnselect,
    MatchingUnselectNonMatchingDoNothing,
    MatchingUnselectNonMatchingSelect,
    MatchingDoNothingNonMatchingSelect
}
