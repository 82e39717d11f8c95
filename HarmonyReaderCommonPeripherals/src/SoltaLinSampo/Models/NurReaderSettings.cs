/*
 * Reader radio settings nested in each NurReader; apart from the link frequency, RF profile and
 * antenna mask, values default to zero.
 */
using System.Text.Json.Serialization;

namespace HarmonyReaderCommon.Peripherals.SoltaLinSampo.Models
{
    public class NurReaderSettings
    {
        public int UseSettings { get; set; }

        public int QValue { get; set; }

        public int Rounds { get; set; }

        public int Session { get; set; }

        public int Target { get; set; }

        /// <summary>
        /// Kept as a string, unlike the other numeric settings.
        /// </summary>
        public string LinkFrequency { get; set; } = "160000";

        public int TxLevel { get; set; }

        public int RxDecoding { get; set; }

        public int TxModulation { get; set; }

        public int RxSensitivity { get; set; }

        public int RfProfile { get; set; } = 1;

        public int EnabledAntennasMask { get; set; } = 1;
    }
}
