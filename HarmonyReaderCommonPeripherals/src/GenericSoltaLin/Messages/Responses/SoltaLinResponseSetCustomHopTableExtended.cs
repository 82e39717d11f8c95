/*
 * Decodes the reply to an extended custom hop table command, keeping the raw payload in Payload
 * either way. Under status 5 the first payload byte is a set of error flags, and each flag is
 * logged. Any other status is read as a frequency table, from byte 28 onward, as 4-byte unsigned
 * kHz values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses
{
    public class SoltaLinResponseSetCustomHopTableExtended : SoltaLinMessage
    {
        /// <summary>
        /// Logger tagged with this class as its source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext<SoltaLinResponseSetCustomHopTableExtended>();
        
        protected override CommandEnum Command => CommandEnum.CmdSetCustomHopTableExtended;

        public List<byte> Payload { get; set; }

        public byte ErrorFlags { get; set; }
        
        public List<uint> FrequenciesKhz { get; set; } = new List<uint>();

        public SoltaLinResponseSetCustomHopTableExtended(byte status, List<byte> payload) : base(status)
        {
            this.Payload = payload;
            if (status == 5)
            {
                // FirstOrDefault yields 0 for an empty payload, so nothing is logged and no
                // exception is thrown.
                this.ErrorFlags = payload.FirstOrDefault();
                if ((ErrorFlags & 1) > 0)
                {
                    Log.Warning("Channel count is either 0 or >100");
                }
 
                if ((ErrorFlags & 2) > 0)
                {
                    Log.Warning("Channel time is < 100 ms");
                }                
   
                if ((ErrorFlags & 4) > 0)
                {
                    Log.Warning("Silent time is > 1000ms");
                }

                if ((ErrorFlags & 8) > 0)
                {
                    Log.Warning("Link frequency is other than 160k, 256k or 320k");
                }

                if ((ErrorFlags & 16) > 0)
                {
                    Log.Warning("Tari setting is other than 1 or 2");
                }
                
                if ((ErrorFlags & 32) > 0)
                {
                    Log.Warning("Length mismatch; the following frequency table has invalid length");
                }
                
                if ((ErrorFlags & 64) > 0)
                {
                    // This bit alone is logged at Information level; every other flag is a
                    // warning.
                    Log.Information("The module encountered an invalid frequency and stopped parsing: either the frequency was out of range or it was not divisible by 25 (kHz)");
                }

                if ((ErrorFlags & 128) > 0)
                {
                    Log.Warning("Either the LBT threshold is too low (< -90) or maximum TX level is out of range (0...19)");
                }
            }
            else
            {
                // Every status other than 5 lands here, so the payload must hold at least 28 bytes
                // or GetRange throws on the negative count.
                this.FrequenciesKhz = new List<uint>();
                var frequenciesData = this.Payload.GetRange(28, this.Payload.Count - 28);
                
                // Each entry is four host-order bytes. A 36-byte payload leaves 8 bytes and yields
                // two frequencies, while a remainder not divisible by 4 makes GetRange throw on
                // the last step.
                for (int i = 0; i < frequenciesData.Count; i+=4)
                {
                    var frequency = BitConverter.ToUInt32(frequenciesData.GetRange(i, 4).ToArray());
                    this.FrequenciesKhz.Add(frequency);
                }
            }
        }
    }
}
