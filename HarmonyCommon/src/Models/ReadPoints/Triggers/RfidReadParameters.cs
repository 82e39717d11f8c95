using HarmonyCommon.Models.Settings;

namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    public class RfidReadParameters
    {
        // Both specify the type and start point of the data required of the tag once detected.
        public MemoryBank MemoryBank { get; set; } // EPC, User memory, and TID are all available in the inventory operation
        /// <summary>
        /// Both values are counted in 16-bit words, not in bytes.
        /// </summary>
        public ushort WordPointer { get; set; }
        public ushort WordCount { get; set; }
        // By setting both the above to 0, you effectively don't need anything other than EPC to be included in the reading
    }
}
