/*
 * Last recorded time, phase, RSSI and frequency; each stays null until first set.
 */
namespace HarmonyReaderCommon.ObservationFilter
{
    public class PhaseSpeedTracking
    {
        public DateTime? LastSeen { get; set; }
        public double? LastPhase { get; set; }
        public double? LastRssi { get; set; }
        public decimal? LastFrequency { get; set; }
    }
}
