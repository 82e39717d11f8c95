/*
 * Sends the command code that stops continuous commands and defines no parameters of its own.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandStopAllContinuousCommands : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdStopAllContinuousCommands;
}
