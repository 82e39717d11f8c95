using System;
using MongoDB.Bson.Serialization.Attributes;
using HarmonyCommon.Models.ElectronicProductCode;

namespace HarmonyCommon.Models.ReadPoints
{
    /// <summary>
    /// A read point observation, as would be returned from <c>TagOperation</c> somewhere in the SDK.
    /// </summary>
    public class ReadPointObservation : ReadPointItem
    {
        /// <summary>
        /// These reads are grouped by this value in AutomationEpcDetailsList, so it must compare by
        /// value for the grouping to work.
        /// </summary>
        public Epc Epc { get; set; }
        public Tid Tid { get; set; }
        public UserMemory UserMemory { get; set; }
        /// <summary>
        /// A null value is read as 0 when building the detail lists, as are a null Antenna and a
        /// null Timestamp.
        /// </summary>
        public decimal? Rssi { get; set; }
        /// <summary>
        /// The antenna ID found on the RFID reader on the ReadPoint hardware.
        /// </summary>
        public int? Antenna { get; set; }
        public decimal? Frequency { get; set; }
        public double? Phase { get; set; }
        /// <summary>
        /// The speed in meters/second reported directly by the reader
        /// </summary>
        public double? Speed { get; set; }
        /// <summary>
        /// After each read on an EPC, this value is updated with an exponential backoff.
        /// So if values are 0.1, 0.2, 0.5, the average becomes (0.1 + 0.2/2 + 0.5/4) / 3
        /// This ensures that the last reads are more aggregated
        /// </summary>
        public double? AverageSpeed { get; set; }
        /// <summary>
        /// The distance in meters of the tag from the antenna
        /// </summary>
        public double? Distance { get; set; }
        /// <summary>
        /// The timestamp of the speed measurement
        /// </summary>
        public DateTime? SpeedTimestamp { get; set; }
        public int? Azimuth { get; set; }
        public int ? ElevationAngle { get; set; }
        public bool? Polarisation { get; set; }
    }
}
