using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses;

/// <summary>
/// Reply to reading GPIO pins: a count byte, then four bytes per pin (0-based number, enabled,
/// type, state). GpioStates stays null unless the status is zero.
/// </summary>
public class SoltaLinResponseGetGpio : SoltaLinMessage
{
    public SoltaLinResponseGetGpio(byte status, List<byte> payload) : base(status)
    {
        if (Status != 0)
            return;

        GpioStates = new List<GpioState>();
        for (var i = 1; i + 3 < payload.Count; i += 4)
        {
            GpioStates.Add(new GpioState { Pin = (byte)(payload[i] + 1), State = payload[i + 3] == 1 });
        }
    }

    protected override CommandEnum Command => CommandEnum.CmdGetGpio;

    public List<GpioState>? GpioStates { get; }
}
