/*
 * Turns a sequence of 16-bit words into one uppercase hex string, with four digits per word in
 * input order.
 */
using System.Text;

namespace HarmonyCommon.Extensions;

public static class WordListExtensions
{
    public static string? ToHexString(this IEnumerable<ushort>? ushortValues)
    {
        // Null input yields null, while an empty sequence yields an empty string.
        if (ushortValues == null)
        {
            return null;
        }

        StringBuilder hexStringBuilder = new();
        foreach (ushort ushortValue in ushortValues)
        {
            // X4 pads each word to four digits, so 0x00AB becomes 00AB.
            hexStringBuilder.Append(ushortValue.ToString("X4"));
        }

        return hexStringBuilder.ToString();
    }
}
