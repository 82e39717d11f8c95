/*
 * Holds per-EPC observation state: when it was last seen, on which most likely antenna, and when
 * actions last fired overall and per antenna.
 */
using System;

namespace HarmonyReaderCommon.ObservationFilter;

public class EpcState
{
    public enum StateEnum
    {
        New,
        Updated
    }

    public EpcState(DateTime timestamp, int lastMostLikelyAntenna)
    {
        // All three timestamps start at the first sighting, so action intervals count from then.
        State = StateEnum.New;
        LastSeen = timestamp;
        LastAction = timestamp;
        LastActionPerAntenna = timestamp;
        LastMostLikelyAntenna = lastMostLikelyAntenna;
    }

    public StateEnum State { get; internal set; }
    public DateTime LastSeen { get; private set; }
    public DateTime LastAction { get; private set; }
    public DateTime LastActionPerAntenna { get; private set; }
    public int LastMostLikelyAntenna { get; private set; }

    public void UpdateLastSeen(DateTime lastSeen, int lastMostLikelyAntenna)
    {
        State = StateEnum.Updated;
        LastSeen = lastSeen;
        LastMostLikelyAntenna = lastMostLikelyAntenna;
    }

    public void UpdateLastAction()
    {
        // Uses UtcNow, so LastSeen timestamps should be UTC for comparisons to line up.
        LastAction = DateTime.UtcNow;
    }

    public void UpdateLastActionPerAntenna()
    {
        LastActionPerAntenna = DateTime.UtcNow;
    }
}
