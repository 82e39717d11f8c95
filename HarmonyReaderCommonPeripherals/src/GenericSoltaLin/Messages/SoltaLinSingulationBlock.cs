using HarmonyCommon.Models.Settings;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages;

/// <summary>
/// Selects the tag an access command works on: the tags whose memory in Bank, from bit Address,
/// matches Mask. For an EPC that is the EPC bank from bit 32 (after the CRC and PC words).
/// </summary>
public class SoltaLinSingulationBlock
{
    public MemoryBank Bank { get; set; }

    /// <summary>
    /// Start of the mask in bits.
    /// </summary>
    public uint Address { get; set; }

    public List<byte> Mask { get; set; } = new();

    /// <summary>
    /// Bytes to follow, bank, address u32, mask length in bits u16, then the mask.
    /// </summary>
    public List<byte> GetBytes()
    {
        var block = new List<byte> { (byte)Bank };
        block.AddRange(BitConverter.GetBytes(Address));
        block.AddRange(BitConverter.GetBytes((ushort)(Mask.Count * 8)));
        block.AddRange(Mask);
        block.Insert(0, (byte)block.Count);
        return block;
    }
}
