using System.Collections;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Extensions;

/// <summary>
/// LLRP writes a BitArray in index order, so index 0 must hold the most significant bit of the
/// first byte. <c>new BitArray(byte[])</c> puts the least significant bit first, hence these.
/// </summary>
public static class LlrpBitArrayExtensions
{
    /// <summary>
    /// A bitCount below the available bits keeps the leading bits; above it pads with zeros.
    /// </summary>
    public static BitArray ToMsbFirstBitArray(this byte[] data, int? bitCount = null)
    {
        var bitArray = new BitArray(bitCount ?? data.Length * 8);
        for (var i = 0; i < bitArray.Length && i / 8 < data.Length; i++)
            bitArray[i] = (data[i / 8] & (0x80 >> (i % 8))) != 0;
        return bitArray;
    }

    /// <summary>
    /// Hexadecimal text, two digits per byte; an odd last digit is read as the high nibble.
    /// </summary>
    public static BitArray ToMsbFirstBitArray(this string hex, int? bitCount = null)
    {
        var hexText = hex.Length % 2 == 1 ? hex + "0" : hex;
        return Convert.FromHexString(hexText).ToMsbFirstBitArray(bitCount ?? hex.Length * 4);
    }
}
