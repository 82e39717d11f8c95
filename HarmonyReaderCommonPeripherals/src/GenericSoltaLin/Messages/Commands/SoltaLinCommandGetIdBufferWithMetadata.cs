/*
 * Requests buffered IDs with metadata by sending a single byte: 1 when Clear is set and 0
 * otherwise.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandGetIdBufferWithMetadata : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdGetIdBufferWithMetadata;

    public bool Clear { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            return new List<byte>{(byte)(this.Clear ? 1 : 0)};
        }
    }
}
