/*
 * Asks for the state of selected GPIO pins by sending one mask byte with a bit for each requested
 * pin; a null or empty list sends no parameters.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandGetGpio : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdGetGpio;

    public List<byte>? Pins { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte>();

            if (Pins == null || Pins.Count == 0)
            {
                return parameters;
            }

            byte flags = 0;
            Pins?.ForEach(pin =>
            {
                // Pins are 1-based, so pins 1, 2 and 8 give mask 0x83, and a duplicate pin sets
                // the same bit only once.
                var bitIndex = (byte)(pin - 1);
                flags |= (byte)(1 << bitIndex);
            });
            parameters.Add(flags);

            return parameters;
        }
    }
}
