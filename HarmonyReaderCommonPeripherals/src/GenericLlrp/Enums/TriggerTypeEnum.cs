/*
 * Byte trigger choices 0 to 4. Each fires on a count of tag observations, attempts or a quiet
 * period, or else on timeout.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum TriggerTypeEnum : byte
{
    UponSeeingNTagObservationsOrTimeout,
    UponSeeingNoMoreNewTagObservationsForTMsOrTimeout,
    NAttemptsToSeeAllTagsInTheFovOrTimeout,
    UponSeeingNUniqueTagObservationsOrTimeout,
    UponSeeingNoMoreUniqueTagObservationsForTMsOrTimeout
}
