using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Chainway.Messages.Command;

/// <summary>
/// A command frame: A5 5A, the length of the whole frame as u16 big-endian, the command code, the
/// data, the XOR of the bytes from the length through the data, and 0D 0A.
/// </summary>
public abstract class ChainwayCommandMessage
{
    protected abstract byte Command { get; }

    protected virtual List<byte> Data => new();

    public byte[] Serialize()
    {
        var data = Data;
        var length = data.Count + 8;
        var frame = new List<byte> { 0xA5, 0x5A, (byte)(length >> 8), (byte)length, Command };
        frame.AddRange(data);

        var check = (byte)0;
        for (var i = 2; i < frame.Count; i++)
        {
            check ^= frame[i];
        }

        frame.AddRange(new byte[] { check, 0x0D, 0x0A });
        return frame.ToArray();
    }
}
