using System.Numerics;
using TagDataTranslationV2.Models;

namespace TagDataTranslationV2.EncodedAiFunctions;

// Encoding and decoding of AI values per TDS 2.x §14.5; bit strings are strings of '0' and '1'.
internal static class Bits
{
    public static string Of(BigInteger value, int count)
    {
        var bits = new char[count];
        for (int i = count - 1; i >= 0; i--, value >>= 1) bits[i] = value.IsEven ? '0' : '1';
        return new string(bits);
    }

    public static BigInteger Value(string bits) => bits.Aggregate(BigInteger.Zero, (v, c) => v * 2 + (c - '0'));

    /// <summary>Bits needed for any number of the given digit count: ceil(digits * log2(10)).</summary>
    public static int ForDigits(int digits) => (int)Math.Ceiling(digits * Math.Log2(10));

    public static bool IsDigits(string value) => value.Length > 0 && value.All(char.IsAsciiDigit);
}

/// <summary>§14.5.4: each digit in 4 bits.</summary>
public static class FixedLengthNumeric
{
    public static TdtResult<string> Encode(string digits) => Bits.IsDigits(digits)
        ? TdtResult<string>.Ok(string.Concat(digits.Select(c => Bits.Of(c - '0', 4))))
        : TdtResult<string>.Failure($"'{digits}' is not a numeric string.");

    public static TdtResult<string> Decode(string bits)
    {
        var digits = bits.Chunk(4).Select(nibble => (int)Bits.Value(new string(nibble))).ToList();
        return digits.All(d => d < 10)
            ? TdtResult<string>.Ok(string.Concat(digits))
            : TdtResult<string>.Failure($"'{bits}' is not a valid numeric encoding.");
    }
}

/// <summary>§14.5.2: the number as an unsigned integer in a fixed number of bits.</summary>
public static class FixedBitLength
{
    public static TdtResult<string> Encode(int value, int bits) => value >= 0 && value < (1L << bits)
        ? TdtResult<string>.Ok(Bits.Of(value, bits))
        : TdtResult<string>.Failure($"{value} does not fit in {bits} bits.");

    /// <summary>Left-pads to the digit count the bit length was sized for, e.g. 20 bits give 6 digits.</summary>
    public static TdtResult<string> Decode(string bits, int numberOfBits) =>
        TdtResult<string>.Ok(Bits.Value(bits).ToString().PadLeft((int)(numberOfBits * Math.Log10(2)), '0'));
}

/// <summary>§14.5.8: YYMMDD as YY 7 bits, MM 4 bits, DD 5 bits.</summary>
public static class DateEncoder
{
    private static readonly int[] Widths = [7, 4, 5];
    public static TdtResult<string> Encode(string yymmdd) => DigitPairs.Encode(yymmdd, Widths);
    public static TdtResult<string> Decode(string bits) => DigitPairs.Decode(bits, Widths);
}

/// <summary>§14.5.9: YYMMDDhhmm as the date's 16 bits, then hh 5 bits and mm 6 bits.</summary>
public static class DateTimeEncoder
{
    private static readonly int[] Widths = [7, 4, 5, 5, 6];
    public static TdtResult<string> Encode(string yymmddhhmm) => DigitPairs.Encode(yymmddhhmm, Widths);
    public static TdtResult<string> Decode(string bits) => DigitPairs.Decode(bits, Widths);
}

internal static class DigitPairs
{
    public static TdtResult<string> Encode(string digits, int[] widths) => Bits.IsDigits(digits) && digits.Length == widths.Length * 2
        ? TdtResult<string>.Ok(string.Concat(widths.Select((w, i) => Bits.Of(int.Parse(digits.Substring(i * 2, 2)), w))))
        : TdtResult<string>.Failure($"'{digits}' is not a {widths.Length * 2}-digit date.");

    public static TdtResult<string> Decode(string bits, int[] widths)
    {
        if (bits.Length != widths.Sum()) return TdtResult<string>.Failure($"A date needs {widths.Sum()} bits, not {bits.Length}.");
        int position = 0;
        return TdtResult<string>.Ok(string.Concat(widths.Select(w => ((int)Bits.Value(bits.Substring((position += w) - w, w))).ToString("D2"))));
    }
}
