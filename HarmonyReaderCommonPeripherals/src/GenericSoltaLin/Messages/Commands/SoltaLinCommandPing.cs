/*
 * Pings the module; only the command code is set, and the parameters come from the base message.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandPing : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdPing;
}
