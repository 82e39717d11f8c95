/*
 * Eight byte actions, 0 to 7, each naming what happens to matching tags and what happens to
 * non-matching tags.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum StateAwareActionEnum : byte
{
    MatchingAssertSlInventoriedToAAndNotMatchingDeassertSlInventoriedToB,
    MatchingAssertSlInventoriedToAAndNotMatchingDoNothing,
    MatchingDoNothingAndNotMatchingDeassertSlOrInventoriedToB,
    MatchingNegateSlOrInventoriedAToBBtoAAndNotMatchingDoNothing,
    /// <summary>
    /// Value 4 mirrors 0: matching tags are deasserted to B and the rest asserted to A, where 0
    /// asserts matching tags and deasserts the others.
    /// </summary>
    MatchingDeassertSlOrInventoriedToBAndNotMatchingAssertSlOrInventoriedToA,
    MatchingDeassertSlOrInventoriedToBAndNotMatchingDoNothing,
    MatchingDoNothingAndNotMatchingAssertSlOrInventoriedToA,
    MatchingDoNothingNotMatchingNegateSlOrInventoriedAtoBBtoA
}
