/*
 * Produces hex text for any byte sequence by copying it to an array and reusing the table-based
 * conversion.
 */
using System.Collections.Generic;
using System.Linq;

namespace HarmonyCommon.Extensions;

public static class ByteIEnumerableExtensions
{
    public static string ToHexString(this IEnumerable<byte> byteArray)
    {
        return ByteArrayExtensions.ToHexString(byteArray.ToArray());
    }
}
