/*
 * Looks up the identifier's row in encoding table F, splits the value into one or two components
 * with a character cursor, and turns each component into bits using the function the row names,
 * concatenating the results. Whether a component is fixed or variable length is decided by
 * DetermineIfVariableLengthComponent, which AiDecoder also calls, so encoding and decoding split
 * the same way. Fixed components take a set character count and encode into a set bit width.
 * Variable components pass the length-indicator width and maximum length on to the encoding
 * function. The second component reads from the same cursor, so it starts where the first ended,
 * and the first failure is returned as is.
 */
using System.Text;

using TagDataTranslationV2.Models;

namespace TagDataTranslationV2.Tdt;

/// <summary>
/// Encodes one application identifier's value into bits, following its row in encoding table F for
/// one or two components.
/// </summary>
public static class AiEncoder
{
    public static TdtResult<string> Encode(string applicationIdentifier, string aiValue)
    {
        var sb = new StringBuilder();
        // First throws for an identifier with no table row.
        var tableFRow = Gs1TdtResources.Instance.EncodingTableF.Rows.First(
            row => row.A.Equals(applicationIdentifier));
        // The cursor walks over the characters of the value, not over bits.
        var cursor = new Cursor(aiValue);

        var component1 = EncodeComponent(tableFRow, cursor, true);
        if (component1.IsError)
        {
            return TdtResult<string>.Failure(component1.Error);
        }
        sb.Append(component1.Value);

        if (tableFRow.I != null)
        {
            var component2 = EncodeComponent(tableFRow, cursor, false);
            if (component2.IsError)
            {
                return TdtResult<string>.Failure(component2.Error);
            }
            sb.Append(component2.Value);
        }
        
        return TdtResult<string>.Ok(sb.ToString());
    }

    private static TdtResult<string> EncodeComponent(Row tableFRow, Cursor cursor, bool isFirstComponent)
    {
        // A first component counts as variable length when it has no fixed bit length or uses the
        // integer form without an encoding indicator.
        if (DetermineIfVariableLengthComponent(tableFRow, isFirstComponent))
        {
            return EncodeVariableLengthComponent(tableFRow, cursor, isFirstComponent);
        }
        return ProcessFixedLengthCharacterComponent(tableFRow, cursor, isFirstComponent);
    }

    private static TdtResult<string> EncodeVariableLengthComponent(Row tableFRow, Cursor cursor, bool isFirstComponent)
    {
        var component = GetComponent(tableFRow, cursor, isFirstComponent);
        // Columns G and H give the first component's length-indicator width and maximum length; N
        // and O give the second's.
        var lengthIndicatorBits = int.Parse(isFirstComponent ? tableFRow.G : tableFRow.N);
        var maxLength = int.Parse(isFirstComponent ? tableFRow.H : tableFRow.O);
        var encodingFunction = isFirstComponent ?  tableFRow.B : tableFRow.I;

        return EncodeVariableLength(component, encodingFunction, lengthIndicatorBits, maxLength);
    }

    internal static bool DetermineIfVariableLengthComponent(Row tableFRow, bool isFirstComponent)
    {
        if (isFirstComponent)
        {
            // A second component is variable length only when its fixed bit length (L) is absent.
            return tableFRow.E == null || tableFRow.B == "Variable-length integer without encoding indicator";
        }
        
        return tableFRow.L == null;
    }

    /// <summary>
    /// A first component with no character length takes the whole value without moving the cursor.
    /// </summary>
    private static string GetComponent(Row tableFRow, Cursor cursor, bool isFirstComponent)
    {
        if (isFirstComponent && tableFRow.D == null)
        {
            // Returning Data without Move leaves the cursor at its start.
            return cursor.Data;
        }
        
        var componentLength = GetComponentLength(tableFRow, cursor, isFirstComponent);
        return cursor.Move(componentLength);
    }

    /// <summary>
    /// With no second-component length, the second component is whatever follows the first
    /// component's length. For example, a 10-character value with D = 6 leaves 4.
    /// </summary>
    private static int GetComponentLength(Row tableFRow, Cursor cursor, bool isFirstComponent)
    {
        if (isFirstComponent)
        {
            return int.Parse(tableFRow.D);
        }
        if (tableFRow.K == null)
        {
            // Data is the whole value regardless of cursor position, so this length depends only
            // on D. For example, a 10-character value with D = 6 gives 4.
            return cursor.Data.Length - int.Parse(tableFRow.D);
        }
        return int.Parse(tableFRow.K);
    }

    /// <summary>
    /// Takes the row's character count from the cursor, then encodes it into the row's fixed number
    /// of bits.
    /// </summary>
    private static TdtResult<string> ProcessFixedLengthCharacterComponent(Row tableFRow, Cursor cursor, bool isFirstComponent)
    {
        int componentLength = int.Parse(isFirstComponent ? tableFRow.D : tableFRow.K);
        // Moving the cursor here makes the next component start right after these characters.
        var component = cursor.Move(componentLength);
        
        int fixedLengthBits = int.Parse(isFirstComponent ? tableFRow.E : tableFRow.L);
        string encodingFunction = isFirstComponent ? tableFRow.B : tableFRow.I;
        
        return EncodeFixedLength(component, encodingFunction, fixedLengthBits);
    }

    private static TdtResult<string> EncodeFixedLength(string input, string encodingFunction, int fixedLengthBits)
    {
        var result = encodingFunction switch
        {
            "Fixed-length numeric" => EncodedAiFunctions.FixedLengthNumeric.Encode(input),
            "6-digit date YYMMDD" => EncodedAiFunctions.DateEncoder.Encode(input),
            "Fixed-Bit-Length Integer" => EncodedAiFunctions.FixedBitLength.Encode(int.Parse(input), fixedLengthBits),
            "10-digit date+time YYMMDDhhmm" => EncodedAiFunctions.DateTimeEncoder.Encode(input),
            _ => TdtResult<string>.Failure($"Unknown encoding function: {encodingFunction}")
        };

        // Builds a new result that carries the chosen function's value or error.
        return result.IsSuccess ? TdtResult<string>.Ok(result.Value) : TdtResult<string>.Failure(result.Error);
    }

    private static TdtResult<string> EncodeVariableLength(string input, string encodingFunction, int lengthIndicatorNumberOfBits, int maxLength)
    {
        var result = encodingFunction switch
        {
            "Variable-length alphanumeric" => EncodedAiFunctions.VariableLengthAlphanumeric.Encode(input, lengthIndicatorNumberOfBits, maxLength),
            "Variable-length 7-bit ASCII" => EncodedAiFunctions.VariableLength7BitAscii.Encode(input, lengthIndicatorNumberOfBits, maxLength),
            "Variable-length filesafe URI-safe base 64 (see RFC 4648 section 5)" => EncodedAiFunctions.VariableLengthFileSafeBase64.Encode(input, lengthIndicatorNumberOfBits, maxLength),
            "Delimited/terminated numeric" => EncodedAiFunctions.DelimitedOrTerminatedNumeric.Encode(input, lengthIndicatorNumberOfBits, maxLength),
            "Variable-length integer without encoding indicator" => EncodedAiFunctions.VariableLengthInteger.Encode(input, lengthIndicatorNumberOfBits, maxLength, false),
            _ => TdtResult<string>.Failure($"Unknown encoding function: {encodingFunction}")
        };
        
        return result.IsSuccess ? TdtResult<string>.Ok(result.Value) : TdtResult<string>.Failure(result.Error);
    }
}
