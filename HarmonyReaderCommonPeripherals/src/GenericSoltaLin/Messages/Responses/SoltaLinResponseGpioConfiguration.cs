/*
 * Decodes the reply to a GPIO configure command into one GpioConfiguration per four-byte group,
 * numbering pins from 1 in payload order.
 */
using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses
{
    public class SoltaLinResponseGpioConfiguration : SoltaLinMessage
    {
        public SoltaLinResponseGpioConfiguration(byte status, List<byte> payload) : base(status)
        {
            // On a non-zero status nothing is parsed and GpioConfigurations stays null.
            if (this.Status == 0)
            {
                var gpioCount = payload[0];
                this.GpioConfigurations = new List<GpioConfiguration>();

                // Parsing starts after byte 0 and stops at the payload end rather than at the
                // count held in byte 0. A 9-byte payload yields two entries, pins 1 and 2, and a
                // trailing partial group makes the indexer throw.
                var i = 1;
                byte pin = 1;
                while (i < payload.Count)
                {
                    var enabled = payload[i++] == 1;
                    var type = (GpioType) payload[i++];
                    var edge = (GpiEdge) payload[i++];
                    var action = (GpiAction) payload[i++];

                    this.GpioConfigurations.Add(
                        new GpioConfiguration()
                        {
                            Pin = pin++,
                            Enabled = enabled,
                            Type = type,
                            Edge = edge,
                            Action = action
                        });
                }
            }
        }
        
        
        protected override CommandEnum Command => CommandEnum.CmdConfigureGpio;
        public List<GpioConfiguration> GpioConfigurations { get; }
    }
}
