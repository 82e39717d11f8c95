/*
 * Decodes a ping reply; IsOk is true only when the status is 0 and the payload starts with the
 * ASCII bytes 'O' and 'K'.
 */
using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses
{
    public class SoltaLinResponsePing : SoltaLinMessage
    {
        public SoltaLinResponsePing(byte status, List<byte> payload) : base(status)
        {
            // Payload bytes are read only after a zero status; with fewer than two bytes the
            // indexer then throws.
            if (this.Status == 0 && payload[0] == (byte) 'O' && payload[1] == (byte) 'K')
            {
                this.IsOk = true;
            }
            else
            {
                this.IsOk = false;
            }
        }
        
        protected override CommandEnum Command => CommandEnum.CmdPing;
        
        public bool IsOk { get; }
    }
}
