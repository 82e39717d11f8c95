using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyCommon.Helpers;

namespace HarmonyCommon.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Four bits per hex digit, most significant first: "A" gives 1,0,1,0. Upper and lower case
    /// are both read; any other character throws a FormatException.
    /// </summary>
    public static BitArray ToBitArray(this string hexadecimal)
    {
        var bits = new BitArray(hexadecimal.Length * 4);
        for (var i = 0; i < hexadecimal.Length; i++)
        {
            var nibble = Convert.ToInt32(hexadecimal[i].ToString(), 16);
            for (var b = 0; b < 4; b++)
            {
                bits[i * 4 + b] = (nibble & (8 >> b)) != 0;
            }
        }
        return bits;
    }

    /// <summary>
    /// Reads up to eight hex digits (e.g. a 32-bit password) as an unsigned number.
    /// </summary>
    public static uint ToUInt(this string hexadecimal)
    {
        return Convert.ToUInt32(hexadecimal, 16);
    }

    /// <summary>
    /// Splits hex into 16-bit words of four digits each: "0102ABCD" gives { 0x0102, 0xABCD }.
    /// </summary>
    public static List<ushort> ToWordList(this string hexadecimal)
    {
        var words = new List<ushort>();
        for (var i = 0; i + HarmonyConstants.HexDigitsPerWord <= hexadecimal.Length; i += HarmonyConstants.HexDigitsPerWord)
        {
            words.Add(Convert.ToUInt16(hexadecimal.Substring(i, HarmonyConstants.HexDigitsPerWord), 16));
        }
        return words;
    }
}
