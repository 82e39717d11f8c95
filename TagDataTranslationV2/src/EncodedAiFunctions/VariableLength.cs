/*
 * Encodes and decodes variable-length bit components, where every encoder returns indicator,
 * length indicator and data as one bit string. The shared VariableLength helpers check a value
 * against its Table E row and pack characters at a fixed width. Each method class chooses the
 * width and character code for one indicator. VariableLengthAlphanumeric tries every method and
 * keeps the shortest, and on decoding it dispatches on the three indicator bits.
 * DelimitedOrTerminatedNumeric puts a digit prefix in front and hands any non-digit remainder to
 * it.
 */
using System.Numerics;
using System.Text.RegularExpressions;
using TagDataTranslationV2.Models;
using TagDataTranslationV2.Tdt;

namespace TagDataTranslationV2.EncodedAiFunctions;

// Variable-length encodings (§14.5.5, §14.5.6): an encoder returns the whole component (encoding
// indicator, length indicator, data); a decoder gets the cursor past both indicators and the
// length in characters.
internal static class VariableLength
{
    /// <summary>
    /// Fails when the value is empty, longer than max or has a character outside the Table E set
    /// of the encoding indicator.
    /// </summary>
    public static TdtResult<string> Encode(string indicator, string value, int liBits, int max, Func<string, string> data)
    {
        // Looks up the Table E row by the indicator in column B. Column F is the pattern one
        // character must match, and C is the method's name for messages.
        var row = Gs1TdtResources.Instance.EncodingTableE.Rows.Find(r => r.B == indicator)!;
        // The anchored, repeated pattern makes every character of the value match row F.
        if (value.Length == 0 || value.Length > max || !Regex.IsMatch(value, $"^(?:{row.F})+$"))
        {
            return TdtResult<string>.Failure($"'{value}' cannot be encoded as {row.C} of at most {max} characters.");
        }
        // For example, 7-bit ASCII "AB" with a 5-bit length indicator gives 100, 00010, 1000001
        // and 1000010, which is 22 bits.
        return TdtResult<string>.Ok(indicator + Bits.Of(value.Length, liBits) + data(value));
    }

    /// <summary>
    /// Bits.Of keeps only the low bitsPerChar bits of each code.
    /// </summary>
    public static string EncodeChars(string value, int bitsPerChar, Func<char, int> code) =>
        string.Concat(value.Select(c => Bits.Of(code(c), bitsPerChar)));

    /// <summary>
    /// Calls cursor.Move(bitsPerChar) once per character, in order, and maps each value to a char.
    /// </summary>
    public static TdtResult<string> DecodeChars(Cursor cursor, int length, int bitsPerChar, Func<int, char> character) =>
        TdtResult<string>.Ok(string.Concat(Enumerable.Range(0, length).Select(_ => character((int)Bits.Value(cursor.Move(bitsPerChar))))));
}

/// <summary>§14.5.6.1 (with the indicator 000) and §14.5.13 (without): the digits as one integer in ceil(L*log2 10) bits.</summary>
public static class VariableLengthInteger
{
    public static TdtResult<string> Encode(string value, int liBits, int max, bool withIndicator)
    {
        // For "12345", ForDigits(5) = ceil(16.61) = 17 data bits. "007" stores 7 in 10 bits with
        // length 3, so the leading zeros survive only through the length indicator.
        var result = VariableLength.Encode("000", value, liBits, max, v => Bits.Of(BigInteger.Parse(v), Bits.ForDigits(v.Length)));
        // Without the indicator, only the first three bits ("000") are cut off, and the length
        // indicator stays.
        return withIndicator || result.IsError ? result : TdtResult<string>.Ok(result.Value[3..]);
    }

    /// <summary>
    /// The padding restores leading zeros from the length, so 7 with length 3 becomes "007".
    /// </summary>
    public static TdtResult<string> Decode(Cursor cursor, int length) =>
        TdtResult<string>.Ok(Bits.Value(cursor.Move(Bits.ForDigits(length))).ToString().PadLeft(length, '0'));
}

/// <summary>§14.5.6.2-3: one hex digit in 4 bits.</summary>
public static class VariableLengthHex
{
    /// <summary>
    /// Convert accepts either letter case, so only the Table E row of 001 or 010 decides which case
    /// is allowed.
    /// </summary>
    public static TdtResult<string> Encode(string value, int liBits, int max, bool upperCase) =>
        VariableLength.Encode(upperCase ? "001" : "010", value, liBits, max, v => VariableLength.EncodeChars(v, 4, c => Convert.ToInt32(c.ToString(), 16)));

    public static TdtResult<string> DecodeUpperCase(Cursor cursor, int length) => VariableLength.DecodeChars(cursor, length, 4, n => "0123456789ABCDEF"[n]);
    public static TdtResult<string> DecodeLowerCase(Cursor cursor, int length) => VariableLength.DecodeChars(cursor, length, 4, n => "0123456789abcdef"[n]);
}

/// <summary>§14.5.6.4: file-safe URI-safe base 64 (RFC 4648 §5), 6 bits per character.</summary>
public static class VariableLengthFileSafeBase64
{
    /// <summary>
    /// The index of a character is its 6-bit code, so 'A' is 0 and '_' is 63.
    /// </summary>
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
    public static TdtResult<string> Encode(string value, int liBits, int max) =>
        VariableLength.Encode("011", value, liBits, max, v => VariableLength.EncodeChars(v, 6, c => Alphabet.IndexOf(c)));
    public static TdtResult<string> Decode(Cursor cursor, int length) => VariableLength.DecodeChars(cursor, length, 6, n => Alphabet[n]);
}

/// <summary>§14.5.6.6: 7 bits per ASCII character.</summary>
public static class VariableLength7BitAscii
{
    public static TdtResult<string> Encode(string value, int liBits, int max) =>
        VariableLength.Encode("100", value, liBits, max, v => VariableLength.EncodeChars(v, 7, c => c));
    public static TdtResult<string> Decode(Cursor cursor, int length) => VariableLength.DecodeChars(cursor, length, 7, n => (char)n);
}

/// <summary>§14.5.6.5: each group of 3 characters (padded with PAD) as 1600*i1 + 40*i2 + i3 + 1 in 16 bits.</summary>
public static class VariableLengthUrnCode40
{
    /// <summary>
    /// Forty entries, where index 0 ('\0') is the padding character.
    /// </summary>
    private const string Table = "\0ABCDEFGHIJKLMNOPQRSTUVWXYZ-.:0123456789";

    /// <summary>
    /// The value is padded up to a multiple of 3. For example, "AB" becomes "AB\0", and 1600*1 +
    /// 40*2 + 0 + 1 = 1681. The largest group, 64000, still fits in 16 bits.
    /// </summary>
    public static TdtResult<string> Encode(string value, int liBits, int max) =>
        VariableLength.Encode("101", value, liBits, max, v => string.Concat(v.PadRight((v.Length + 2) / 3 * 3, '\0').Chunk(3)
            .Select(g => Bits.Of(1600 * Table.IndexOf(g[0]) + 40 * Table.IndexOf(g[1]) + Table.IndexOf(g[2]) + 1, 16))));

    public static TdtResult<string> Decode(Cursor cursor, int length)
    {
        var chars = Enumerable.Range(0, (length + 2) / 3).SelectMany(_ =>
        {
            // Undoes the +1. For 1681, v = 1680 splits into 1 (A), 42 % 40 = 2 (B) and 0
            // (padding).
            int v = (int)Bits.Value(cursor.Move(16)) - 1;
            return new[] { Table[v / 1600], Table[v / 40 % 40], Table[v % 40] };
        });
        // Take(length) drops the padding characters of the last group.
        return TdtResult<string>.Ok(new string(chars.Take(length).ToArray()));
    }
}

/// <summary>§14.5.6: the applicable encoding with the fewest bits; on a tie the lower encoding indicator.</summary>
public static class VariableLengthAlphanumeric
{
    public static TdtResult<string> Encode(string value, int liBits, int max)
    {
        // Every method is tried, and the failures are dropped. MinBy keeps the first shortest
        // result, and the array follows the indicator order 000 to 101, so ties go to the lower
        // indicator. If the integer method takes "123", its 10 data bits beat hex's 12.
        var best = new[]
        {
            VariableLengthInteger.Encode(value, liBits, max, true),
            VariableLengthHex.Encode(value, liBits, max, true),
            VariableLengthHex.Encode(value, liBits, max, false),
            VariableLengthFileSafeBase64.Encode(value, liBits, max),
            VariableLength7BitAscii.Encode(value, liBits, max),
            VariableLengthUrnCode40.Encode(value, liBits, max)
        }.Where(r => r.IsSuccess).MinBy(r => r.Value.Length);
        // Used when every method rejects the value.
        return best ?? TdtResult<string>.Failure($"No encoding method applies to '{value}' (at most {max} characters).");
    }

    /// <summary>Reads the encoding indicator and length indicator, then the data.</summary>
    public static TdtResult<string> Decode(Cursor cursor, int liBits)
    {
        string indicator = cursor.Move(3);
        int length = (int)Bits.Value(cursor.Move(liBits));
        // Indicators 110 and 111 have no method and fail.
        return indicator switch
        {
            "000" => VariableLengthInteger.Decode(cursor, length),
            "001" => VariableLengthHex.DecodeUpperCase(cursor, length),
            "010" => VariableLengthHex.DecodeLowerCase(cursor, length),
            "011" => VariableLengthFileSafeBase64.Decode(cursor, length),
            "100" => VariableLength7BitAscii.Decode(cursor, length),
            "101" => VariableLengthUrnCode40.Decode(cursor, length),
            _ => TdtResult<string>.Failure($"Unknown encoding indicator ({indicator}).")
        };
    }
}

/// <summary>
/// §14.5.5: the leading digits in 4 bits each, then 1111 when the value is all digits, or 1110 and
/// the rest as a variable-length alphanumeric component.
/// </summary>
public static class DelimitedOrTerminatedNumeric
{
    public static TdtResult<string> Encode(string value, int liBits, int max)
    {
        // The whole value is checked here, and the non-digit rest is checked against max again in
        // VariableLengthAlphanumeric.
        if (value.Length == 0 || value.Length > max)
        {
            return TdtResult<string>.Failure($"'{value}' must have 1 to {max} characters.");
        }
        // Only the digits before the first non-digit go into the 4-bit prefix.
        string digits = new(value.TakeWhile(char.IsAsciiDigit).ToArray());
        string numeric = VariableLength.EncodeChars(digits, 4, c => c - '0');
        if (digits.Length == value.Length)
        {
            // For example, "123" becomes 0001 0010 0011 1111.
            return TdtResult<string>.Ok(numeric + "1111");
        }
        // For "12AB", the prefix 0001 0010 is followed by 1110 and the shortest encoding of "AB".
        var rest = VariableLengthAlphanumeric.Encode(value[digits.Length..], liBits, max);
        return rest.IsError ? rest : TdtResult<string>.Ok(numeric + "1110" + rest.Value);
    }

    public static TdtResult<string> Decode(string data, int liBits, Cursor cursor)
    {
        var digits = new System.Text.StringBuilder();
        // Reads nibbles until 1111 (all digits) or 1110 (rest follows); values 10 to 13 fail.
        for (string nibble = cursor.Move(4); ; nibble = cursor.Move(4))
        {
            int n = (int)Bits.Value(nibble);
            if (n == 15) return TdtResult<string>.Ok(digits.ToString());
            if (n == 14) break;
            if (n > 9) return TdtResult<string>.Failure($"Invalid digit {nibble} in a delimited numeric component.");
            digits.Append(n);
        }
        var rest = VariableLengthAlphanumeric.Decode(cursor, liBits);
        // The digit prefix and the decoded rest are joined in their original order.
        return rest.IsError ? rest : TdtResult<string>.Ok(digits + rest.Value);
    }
}
