/*
 * Represents the reply to an inventory-stream command; the payload is not read, so only the status
 * byte and command code are kept.
 */
using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses
{
    public class SoltaLinResponseInventoryStream : SoltaLinMessage
    {
        public SoltaLinResponseInventoryStream(byte status, List<byte> payload) : base(status)
        {
        }

        
        protected override CommandEnum Command => CommandEnum.CmdInventoryStream;
    }
}
