/*
 * Decodes the reply to a set-GPIO command into pin and state pairs.
 */
using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses
{
    public class SoltaLinResponseSetGpio : SoltaLinMessage
    {
        public SoltaLinResponseSetGpio(byte status, List<byte> payload) : base(status)
        {
            // On a non-zero status GpioStates stays null.
            if (this.Status == 0)
            {
                var modifiedCount = payload[0];
                this.GpioStates = new List<GpioState>();

                // Two-byte pairs follow byte 0 until the payload ends: a zero-based pin index,
                // reported as index + 1, and a state that is true only for 1. Payload [2, 0, 1, 3,
                // 0] gives pin 1 on and pin 4 off.
                var i = 1;
                
                while (i < payload.Count)
                {
                    byte pin = (byte) (payload[i++] + 1);
                    var state = payload[i++] == 1;
                    this.GpioStates.Add(
                        new GpioState()
                        {
                            Pin = pin,
                            State = state
                        });
                }
            }
        }
        
        
        protected override CommandEnum Command => CommandEnum.CmdSetGpio;
        
        public List<GpioState> GpioStates { get; }
    }
}
