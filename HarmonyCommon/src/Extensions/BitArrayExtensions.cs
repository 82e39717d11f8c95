/*
 * Reads a run of bits from a BitArray, either as text of '0' and '1' or as an unsigned number,
 * with the first bit of the run as the most significant. Each method first checks that pointer
 * plus length fits inside the array and throws ArgumentException otherwise. A length of 0 yields
 * an empty string or 0.
 */
using System;
using System.Collections;
using System.Text;

namespace HarmonyCommon.Extensions;

public static class BitArrayExtensions
{
    /// <summary>
    /// Returns binary string ("0" and "1") from BitArray.
    /// </summary>
    /// <param name="bitArray">bit array</param>
    /// <param name="pointer">position</param>
    /// <param name="length">bit length</param>
    /// <returns></returns>
    public static string ToBinaryString(this BitArray bitArray, int pointer = 0, int length = 32)
    {
        // Only the upper end is checked, so with the default length of 32 an array shorter than 32
        // bits throws.
        if (bitArray.Count < pointer + length) { throw new ArgumentException("BitArray doesn't have required length"); }
        var builder = new StringBuilder(length);
        for (var i = pointer; i < pointer + length; i++)
        {
            builder.Append(bitArray[i] ? "1" : "0");
        }
        return builder.ToString();
    }

    public static uint ToUInt(this BitArray bitArray, int pointer = 0, int length = 32)
    {
        if (bitArray.Count < pointer + length) { throw new ArgumentException("BitArray doesn't have required length"); }
        if (length > 32) { throw new ArgumentException("Can only fit 32 bits in an uint"); }
        // The whole array is copied to bool[] so that a range slice can pick out the requested
        // bits.
        var array = new bool[bitArray.Length];
        bitArray.CopyTo(array, 0);
        var subArray = array[pointer..(pointer + length)];
        uint value = 0;
        for (var i = 0; i < subArray.Length; i++)
        {
            if (subArray[i])
            {
                // Bit i of the slice lands at position length-1-i, so bits 1,0,1 set 4 and 1,
                // giving 5.
                value |= 1u << subArray.Length - 1 - i;
            }
        }
        return value;
    }

    public static ulong ToULong(this BitArray bitArray, int pointer = 0, int length = 64)
    {
        if (bitArray.Count < pointer + length) { throw new ArgumentException("BitArray doesn't have required length"); }
        if (length > 64) { throw new ArgumentException("Can only fit 64 bits in an ulong"); }
        var array = new bool[bitArray.Length];
        bitArray.CopyTo(array, 0);
        var subArray = array[pointer..(pointer + length)];
        ulong value = 0;
        for (var i = 0; i < subArray.Length; i++)
        {
            if (subArray[i])
            {
                value |= 1ul << subArray.Length - 1 - i;
            }
        }
        return value;
    }
}
