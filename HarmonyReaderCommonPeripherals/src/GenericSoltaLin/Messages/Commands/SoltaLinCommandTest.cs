/*
 * Sends the test command with the fixed four-byte payload 01 02 03 04, regardless of any state.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandTest : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdTest;

    protected override List<byte> Parameters => new List<byte>
    {
        1,
        2,
        3,
        4
    };
}
