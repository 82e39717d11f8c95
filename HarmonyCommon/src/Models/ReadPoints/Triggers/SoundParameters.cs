/*
 * Holds optional frequency, duration and duty-cycle values, each null when not set.
 */
namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    public class SoundParameters
    {
        public uint? FrequencyInHz { get; set; }
        public uint? DurationInMs { get; set; }
        public byte? DutyCycle { get; set; }
    }
}
