/*
 * Sets GPIO outputs: a mask byte marks the affected pins, then one byte per state follows in list
 * order, 1 for true and 0 for false. A null or empty list sends nothing.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandSetGpio : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdSetGpio;

    public List<GpioState>? GpioStates { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte>();

            if (GpioStates == null || GpioStates.Count == 0)
            {
                return parameters;
            }

            byte flags = 0;
            GpioStates?.ForEach(state =>
            {
                // States for pin 2 true and pin 4 false give mask 0x0A, followed by 01 00.
                var bitIndex = (byte)(state.Pin - 1);
                flags |= (byte)(1 << bitIndex);
            });
            parameters.Add(flags);

            GpioStates?.ForEach(state =>
            {
                parameters.Add((byte)(state.State ? 1 : 0));
            });

            return parameters;
        }
    }
}
