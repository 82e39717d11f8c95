/*
 * Builds a tag write. It starts with an option byte whose bit 0 marks an access password and bit 1
 * a singulation block, then the password or four zero bytes, then the optional block. Length,
 * memory bank, word address, word count and the data follow.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;
using HarmonyCommon.Models.Settings;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;

public class SoltaLinCommandWrite : SoltaLinMessage
{
    protected override CommandEnum Command => CommandEnum.CmdWrite;

    public List<byte>? AccessPassword { get; set; }

    public SoltaLinSingulationBlock? SingulationBlock { get; set; }

    public MemoryBank MemoryBank { get; set; }

    public uint WordAddress { get; set; }

    public List<byte> DataToWrite { get; set; }

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte> { 0 };

            if (AccessPassword != null)
            {
                parameters[0] |= 1;
                // The password bytes are appended in the reverse of the list's order.
                parameters.AddRange(AccessPassword.ToArray().Reverse());
            }
            else
            {
                parameters.AddRange(new byte[4]);
            }

            if (SingulationBlock != null)
            {
                parameters[0] |= 2;
                parameters.AddRange(SingulationBlock.GetBytes());
            }

            // The length counts the six bytes of bank, address and word count plus the data, so 4
            // data bytes give length 10 and word count 2.
            byte length = (byte)(6 + DataToWrite.Count);
            parameters.Add(length);
            parameters.Add((byte)MemoryBank);

            var wordAddress = BitConverter.GetBytes(WordAddress);
            parameters.AddRange(wordAddress);

            byte wordCount = (byte)(DataToWrite.Count / 2);
            parameters.Add(wordCount);

            parameters.AddRange(DataToWrite);

            return parameters;
        }
    }
}
