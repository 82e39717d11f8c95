/*
 * Sends the reset command code and defines no parameters of its own.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandReset : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdReset;
}
