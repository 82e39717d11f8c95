using System.Text;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses;

/// <summary>
/// Reply to the reader information query: version u32, then the serial, alternative serial and
/// name, each as a length byte and ASCII text (further fields follow and are not read). Serial and
/// Name stay null unless the status is zero.
/// </summary>
public class SoltaLinResponseGetReaderInformation : SoltaLinMessage
{
    public SoltaLinResponseGetReaderInformation(byte status, List<byte> payload) : base(status)
    {
        if (Status != 0)
            return;

        var index = 4;
        Serial = ReadString(payload, ref index);
        ReadString(payload, ref index);
        Name = ReadString(payload, ref index);
    }

    protected override CommandEnum Command => CommandEnum.CmdGetReaderInformation;

    public string? Serial { get; }

    public string? Name { get; }

    private static string ReadString(List<byte> payload, ref int index)
    {
        var length = payload[index++];
        var text = Encoding.ASCII.GetString(payload.GetRange(index, length).ToArray());
        index += length;
        return text;
    }
}
