/*
 * One observation count, optionally tagged with antenna and frequency for grouping.
 */
namespace HarmonyReaderCommon.Models;

public class ObservationMetric
{
    public int? Antenna { get; set; }
    public decimal? Frequency { get; set; }
    public int Count { get; set; }
}
