/*
 * Converts byte arrays to upper-case hex text, two characters per byte, using a 256-entry table
 * built once by the static constructor.
 */
namespace HarmonyCommon.Extensions;

public static class ByteArrayExtensions
{
    private static readonly uint[] Lookup32;
    static ByteArrayExtensions()
    {
        Lookup32 = CreateLookup32();
    }

    private static uint[] CreateLookup32()
    {
        var result = new uint[256];
        for (var i = 0; i < 256; i++)
        {
            var s = i.ToString("X2");
            // Both digits of i share one uint, the first in the low 16 bits and the second in the
            // high 16, so 0xAB stores 'A' low and 'B' high.
            result[i] = s[0] + ((uint)s[1] << 16);
        }
        return result;
    }
    public static string ToHexString(this byte[] byteArray)
    {
        var result = new char[byteArray.Length * 2];
        for (var i = 0; i < byteArray.Length; i++)
        {
            var val = Lookup32[byteArray[i]];
            result[2 * i] = (char)val;
            result[2 * i + 1] = (char)(val >> 16);
        }
        return new string(result);
    }

}
