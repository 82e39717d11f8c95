/*
 * Decodes a bit string holding a sequence of encoded GS1 Application Identifiers back into their
 * text values. Encoding table F describes how each AI is laid out, and table E maps encoding
 * indicators and spec sections to character decoders. A single Cursor is shared across all AIs and
 * components, so every read consumes bits and the AIs must be decoded in exactly the order given.
 * Each AI has one or two components, and each component is delimited/terminated numeric, variable
 * length, or fixed length, decoded by the matching EncodedAiFunctions routine.
 */
using System.Text;

using TagDataTranslationV2.Models;

namespace TagDataTranslationV2.Tdt;

public static class AiDecoder
{
    /// <summary>
    /// Each decoded value is written into the caller's parameters dictionary under the AI's name,
    /// overwriting any existing entry, and that same dictionary is returned.
    /// </summary>
    public static TdtResult<Dictionary<string, string>> Decode(
        string encodedAiBinaryString,
        List<EncodedAI> encodedAis,
        Dictionary<string, string> parameters)
    {
        var cursor = new Cursor(encodedAiBinaryString);
        
        foreach (var encodedAi in encodedAis)
        {
            var stringBuilder = new StringBuilder();
            var tableFRow = Gs1TdtResources.Instance.EncodingTableF.Rows.First(
                row => row.A.Equals(encodedAi.AI));
            
            // Running out of bits before an AI's first component fails the whole decode.
            if (cursor.Remainder == "")
            {
                return TdtResult<Dictionary<string, string>>.Failure($"There are no bits left to decode encodedAi: {encodedAi.Name}");
            }
            
            var component1 = DecodeComponent(tableFRow, cursor, true);
            if (component1.IsError)
            {
                return TdtResult<Dictionary<string, string>>.Failure(component1.Error);
            }
            stringBuilder.Append(component1.Value);

            if (tableFRow.I != null && cursor.Remainder != "")
            {
                var component2 = DecodeComponent(tableFRow, cursor, false);
                if (component2.IsError)
                {
                    return TdtResult<Dictionary<string, string>>.Failure(component2.Error);
                }
                stringBuilder.Append(component2.Value);
            }
            
            parameters[encodedAi.Name] = stringBuilder.ToString();
        }

        if (cursor.Remainder != "")
        {
            TdtResult<string>.Failure("There are still bits left that have not been decoded.");
        }
        
        return TdtResult<Dictionary<string, string>>.Ok(parameters);
    }

    private static TdtResult<string> DecodeComponent(Row tableFRow, Cursor cursor, bool isFirstComponent)
    {
        // This encoding reads its own length indicator, so only the bit width from column G or N
        // is passed on with the cursor rather than being read here.
        if (tableFRow.B == "Delimited/terminated numeric")
        {
            var lengthIndicatorNumberOfBits = GetLengthIndicatorBitLength(tableFRow, isFirstComponent);
            return EncodedAiFunctions.DelimitedOrTerminatedNumeric.Decode(cursor.Data, lengthIndicatorNumberOfBits, cursor);
        }
        
        // A component is variable length by the encoder's rule: an optional encoding indicator,
        // then a length indicator, then the data.
        if (AiEncoder.DetermineIfVariableLengthComponent(tableFRow, isFirstComponent))
        {
            var lengthIndicatorNumberOfBits = GetLengthIndicatorBitLength(tableFRow, isFirstComponent);
            
            string specSection;
            if (tableFRow.B == "Variable-length integer without encoding indicator" || tableFRow.I == "Variable-length integer without encoding indicator")
            {
                specSection = "14.5.6.1";
            }
            else
            {
                var encodingIndicatorResult = DecodeEncodingIndicator(tableFRow, cursor, isFirstComponent);
                if (encodingIndicatorResult.IsError)
                {
                    return TdtResult<string>.Failure(encodingIndicatorResult.Error);
                }
                specSection = encodingIndicatorResult.Value;
            }

            var maxLengthOfComponent  = int.Parse(isFirstComponent ? tableFRow.H : tableFRow.O);
            // The length indicator gives a character count, not a bit count, and is checked
            // against the maximum from column H or O.
            var lengthIndicator = DecodeLengthIndicator(lengthIndicatorNumberOfBits, cursor);
            if (lengthIndicator.IsError)
            {
                return TdtResult<string>.Failure(lengthIndicator.Error);
            }
            if (lengthIndicator.Value == 0)
            {
                return TdtResult<string>.Failure("The length of the component indicated by the length indicator cannot be 0");
            }
            
            return DecodeVariableLengthComponent(cursor, specSection, lengthIndicator.Value, maxLengthOfComponent);
        }
        return ProcessFixedLengthBinaryComponent(tableFRow, cursor, isFirstComponent);
    }

    /// <summary>
    /// Width of the length indicator in bits: column G for the first component, column N for the
    /// second.
    /// </summary>
    private static int GetLengthIndicatorBitLength(Row tableFRow, bool isFirstComponent) =>
        int.Parse(isFirstComponent ? tableFRow.G : tableFRow.N);

    private static TdtResult<string> DecodeEncodingIndicator(Row tableFRow, Cursor cursor, bool isFirstComponent)
    {
        // Column F or M gives the indicator width in bits. When it is null, no bits are read and
        // the spec section from column C or J is returned.
        var encodingIndicatorNumberOfBits = isFirstComponent ? tableFRow.F : tableFRow.M;
        if (encodingIndicatorNumberOfBits != null)
        {
            int numberOfBits = int.Parse(encodingIndicatorNumberOfBits);
            if (numberOfBits > cursor.Remainder.Length)
            {
                return TdtResult<string>.Failure("Unable to decode the encoding indicator, because there are not enough bits.");
            }
            var encodingIndicator = cursor.Move(numberOfBits);

            // The bits read are matched as text against column B of table E. That row's column G
            // names the spec section later used to choose the decoder.
            var matchingRow = Gs1TdtResources.Instance.EncodingTableE.Rows.Find(r => r.B.Equals(encodingIndicator));
            if (matchingRow != null)
            {
                return TdtResult<string>.Ok(matchingRow.G);
            }

            return TdtResult<string>.Failure($"Unknown encoding indicator ({encodingIndicator}) for encoding a variable length component.");
        }
        
        return TdtResult<string>.Ok(isFirstComponent ? tableFRow.C : tableFRow.J);
    }

    private static TdtResult<int> DecodeLengthIndicator(int lengthIndicatorNumberOfBits, Cursor cursor)
    {
        if (lengthIndicatorNumberOfBits > cursor.Remainder.Length)
        {
            return TdtResult<int>.Failure("Unable to decode the length indicator, because there are not enough bits.");
        }
        // The bits are read as an unsigned binary number, so a five-bit indicator "00110" means
        // six characters.
        return TdtResult<int>.Ok(Convert.ToInt32(cursor.Move(lengthIndicatorNumberOfBits), 2));
    }

    private static TdtResult<string> DecodeVariableLengthComponent(
        Cursor cursor,
        string specSection,
        int lengthOfComponent,
        int maxLengthOfComponent)
    {
        if (lengthOfComponent > maxLengthOfComponent)
        {
            return TdtResult<string>.Failure($"Length of component in characters ({lengthOfComponent}) given by length indicator is larger than the maximum length ({maxLengthOfComponent}).");
        }
        
        // Table E maps the spec section back to a decoder name in column C, which
        // DecodeVariableLength switches on.
        var matchingRow = Gs1TdtResources.Instance.EncodingTableE.Rows.Find(r => r.G.Equals(specSection));
        var decodeFunction = matchingRow.C;
        
        return DecodeVariableLength(cursor, decodeFunction, lengthOfComponent);
    }

    private static TdtResult<string> ProcessFixedLengthBinaryComponent(Row tableFRow, Cursor cursor, bool isFirstComponent)
    {
        // Column E or L gives the fixed width in bits. The length check runs before Move, so the
        // cursor is not advanced when there are too few bits.
        var fixedLengthBits = isFirstComponent ? tableFRow.E : tableFRow.L;
        int fixedLengthValue = int.Parse(fixedLengthBits);
        if (cursor.Remainder.Length < fixedLengthValue)
        {
            return TdtResult<string>.Failure($"Fixed length component encodedAi component is supposed to be {fixedLengthBits} bits long, but there are only {cursor.Remainder.Length} bits left.");
        }
        var encodingFunction = isFirstComponent ? tableFRow.B : tableFRow.I;
        
        return DecodeFixedLength(cursor.Move(fixedLengthValue), encodingFunction, fixedLengthValue);
    }

    private static TdtResult<string> DecodeFixedLength(string binaryString, string decodingFunction, int numberOfBits)
    {
        // Decoder names must match the table text exactly. Any other name yields a failure rather
        // than an exception.
        var result = decodingFunction switch
        {
            "Fixed-length numeric" => EncodedAiFunctions.FixedLengthNumeric.Decode(binaryString),
            "6-digit date YYMMDD" => EncodedAiFunctions.DateEncoder.Decode(binaryString),
            "Fixed-Bit-Length Integer" => EncodedAiFunctions.FixedBitLength.Decode(binaryString, numberOfBits),
            "10-digit date+time YYMMDDhhmm" => EncodedAiFunctions.DateTimeEncoder.Decode(binaryString),
            _ => TdtResult<string>.Failure($"Unknown decoding function: {decodingFunction}")
        };
        
        // Copies the outcome into a new TdtResult<string>, keeping either the value or the error.
        return result.IsSuccess ? TdtResult<string>.Ok(result.Value) : TdtResult<string>.Failure(result.Error);
    }
    
    /// <summary>
    /// Unlike the fixed-length decoders, these receive the cursor and a character count. Each reads
    /// as many bits as its character encoding needs for that many characters.
    /// </summary>
    private static TdtResult<string> DecodeVariableLength(Cursor cursor, string decodingFunction, int componentLengthInCharacters)
    {
        var result = decodingFunction switch
        {
            "Variable-length integer" => EncodedAiFunctions.VariableLengthInteger.Decode(cursor, componentLengthInCharacters),
            "Variable-length upper case hexadecimal" => EncodedAiFunctions.VariableLengthHex.DecodeUpperCase(cursor, componentLengthInCharacters),
            "Variable-length lower case hexadecimal" => EncodedAiFunctions.VariableLengthHex.DecodeLowerCase(cursor, componentLengthInCharacters),
            "Variable-length filesafe URI-safe base 64 (see RFC 4648 section 5)" => EncodedAiFunctions.VariableLengthFileSafeBase64.Decode(cursor, componentLengthInCharacters),
            "Variable-length URN Code 40" => EncodedAiFunctions.VariableLengthUrnCode40.Decode(cursor, componentLengthInCharacters),
            "Variable-length 7-bit ASCII" => EncodedAiFunctions.VariableLength7BitAscii.Decode(cursor, componentLengthInCharacters),
            _ => TdtResult<string>.Failure($"Unknown decoding function: {decodingFunction}")
        };
        
        return result.IsSuccess ? TdtResult<string>.Ok(result.Value) : TdtResult<string>.Failure(result.Error);
    }
}
