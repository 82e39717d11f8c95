using HarmonyCommon.Models.Settings;

namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    /// <summary>
    /// Properties left null fall back to the reader's global settings.
    /// </summary>
    public class RfidTriggerParameters
    {
        /// <summary>
        /// The RF output power in dBm (max ~30, min ~10, depends on reader). If set, this will override the default power set in reader settings.
        /// </summary>
        public decimal? OutputPower { get; set; }
        /// <summary>
        /// Automatically stop this trigger after the first observation message is received.
        /// </summary>
        public bool? AutomaticallyStop { get; set; }
        // The below nullable settings override the ones set in the global reader settings if they're set on a per-trigger basis

        /// <summary>
        /// Whether to include TID memory bank data for RFID tags read in the trigger
        /// </summary>
        public SettingsRfidIncludeMemory IncludeTidMemory { get; set; }
        /// <summary>
        /// Whether to include user memory bank data for RFID tags read in the trigger
        /// </summary>
        public SettingsRfidIncludeMemory IncludeUserMemory { get; set; }

        /// <summary>
        /// Whether to include Reserved memory bank data for RFID tags read in the trigger
        /// </summary>
        public SettingsIncludeReservedMemory IncludeReservedMemory { get; set; }
    }
}
