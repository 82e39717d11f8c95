/*
 * Decodes the inventory command reply from a fixed eight-byte payload, read whatever the status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses
{
    public class SoltaLinResponseInventory : SoltaLinMessage
    {
        public SoltaLinResponseInventory(byte status, List<byte> payload) : base(status)
        {
            // Bytes 0–1 hold tags found, 2–3 tags in memory, 4 rounds, 5–6 collisions and 7
            // current Q. The 16-bit values are signed and in host byte order, so 0xFFFF reads as
            // -1.
            TagsFound = BitConverter.ToInt16(payload.GetRange(0, 2).ToArray(), 0);
            TagsInMemory = BitConverter.ToInt16(payload.GetRange(2, 2).ToArray(), 0);
            Rounds = payload[4];
            Collisions = BitConverter.ToInt16(payload.GetRange(5, 2).ToArray(), 0);
            CurrentQ = payload[7];
        }

        
        protected override CommandEnum Command => CommandEnum.CmdInventory;

        public int TagsFound { get; }

        public int TagsInMemory { get; }

        public int Rounds { get; }

        public int Collisions { get; }

        public int CurrentQ { get; }
    }
}
