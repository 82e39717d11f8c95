/*
 * Encodes GPIO pin configurations as one mask byte with a bit for each listed pin, followed by
 * four bytes per configuration in list order. A null or empty list sends no parameters at all.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandConfigureGpio : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdConfigureGpio;

    public List<GpioConfiguration>? GpioConfigurations { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte>();

            if (GpioConfigurations == null || GpioConfigurations.Count == 0)
            {
                return parameters;
            }

            byte flags = 0;
            GpioConfigurations?.ForEach(c =>
            {
                // Pin numbers are 1-based, so pin 3 sets bit 2, and pins 1 and 3 together give
                // mask 0x05.
                var bitIndex = (byte)(c.Pin - 1);
                flags |= (byte)(1 << bitIndex);
            });
            parameters.Add(flags);

            // Records follow list order, not bit order, and a repeated pin adds a second record
            // while its mask bit is set only once.
            GpioConfigurations?.ForEach(c =>
            {
                parameters.Add((byte)(c.Enabled ? 1 : 0));
                parameters.Add((byte)c.Type);
                parameters.Add((byte)c.Edge);
                parameters.Add((byte)c.Action);
            });

            return parameters;
        }
    }
}
