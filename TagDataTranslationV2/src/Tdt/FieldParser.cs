/*
 * Reads the fields out of an identifier that has already been matched to an option, and writes
 * each field's value into the caller's parameter dictionary. Parse runs the option's regex once
 * and takes each field from the capture group named by its Seq. ParseFieldValue then checks the
 * value's character set. At the binary level, ParseBinaryField decodes the value as a date or as a
 * binary field, and then minimum and maximum bounds are checked. At the binary level, any encoded
 * AIs that follow the matched portion are decoded last. The first failure stops the run and is
 * returned as a failed result.
 */
using System.Text.RegularExpressions;
using TagDataTranslationV2.Enums;
using TagDataTranslationV2.EncodedAiFunctions;
using TagDataTranslationV2.Interfaces;
using TagDataTranslationV2.Models;

namespace TagDataTranslationV2.Tdt;

internal static class FieldParser
{
    /// <summary>
    /// Fields with these names are decoded with DateEncoder instead of BinaryProcessor.
    /// OutputBuilder.EncodeGrammarEntry lists the same names for the reverse direction.
    /// </summary>
    private static readonly HashSet<string> DateFields =
    [
        "prodDate",
        "packDate",
        "bestBeforeDate",
        "sellByDate",
        "expDate",
        "firstFreezeDate",
        "harvestDate"
    ];
    
    /// <summary>
    /// Changes the passed dictionary in place and returns it, unless the encoded-AI step replaces
    /// it. Entries written before a failure stay in the dictionary.
    /// </summary>
    public static TdtResult<Dictionary<string, string>> Parse(OptionMatch inputOptionMatch,
        Dictionary<string, string> parameters)
    {
        Option option = inputOptionMatch.Option;
        // The pattern is applied to the whole identifier again here, because the capture groups
        // are needed. OptionMatcher only tested whether the pattern matched.
        Match match = Regex.Match(inputOptionMatch.EpcIdentifier, option.Pattern);
        
        if (!match.Success)
        {
            return TdtResult<Dictionary<string, string>>.Failure(
                $"No match was found for {inputOptionMatch.EpcIdentifier} on pattern {option.Pattern}",
                TDTTranslationExceptions.TDTOptionNotFound);
        }
        
        // Counts the fields in the order they are listed, and is passed on to BinaryProcessor. It
        // goes up on every path, so it always equals the field's position in option.Fields and
        // never its Seq.
        int fieldIndex = 0;
        foreach (Field field in option.Fields)
        {
            TdtResult<string> fieldValueResult = TryGetFieldValue(match, field);
            if (fieldValueResult.IsError)
            {
                return TdtResult<Dictionary<string, string>>.Failure(fieldValueResult.Error);
            }

            // An empty capture group is stored as an empty string. It skips the character-set,
            // binary and bound checks.
            if (fieldValueResult.Value == "")
            {
                parameters[field.Name] = "";
                fieldIndex++;
                continue;
            }
            
            TdtResult<string> fieldResult = ParseFieldValue(
                inputOptionMatch, field, fieldValueResult.Value, fieldIndex);
            if (fieldResult.IsError)
            {
                return TdtResult<Dictionary<string, string>>.Failure(fieldResult.Error);
            }

            parameters[field.Name] = fieldResult.Value;
            fieldIndex++;
        }

        // Encoded AIs are read from what is left of the identifier after the matched length. For
        // example, a 40-character match on a 60-character binary string leaves the last 20 bits
        // for AiDecoder.
        if (option.HasEncodedAIs && inputOptionMatch.Level.Type == LevelType.BINARY)
        {
            TdtResult<Dictionary<string, string>> decodeResult = AiDecoder.Decode(
                inputOptionMatch.EpcIdentifier[match.Length..], option.EncodedAIs, parameters);
            if (decodeResult.IsError)
            {
                return TdtResult<Dictionary<string, string>>.Failure(decodeResult.Error);
            }

            parameters = decodeResult.Value;
        }

        return TdtResult<Dictionary<string, string>>.Ok(parameters);
    }

    /// <summary>
    /// The character set is checked on the raw captured text before any decoding. At the binary
    /// level, this means the set is tested against the bit string, not the decimal result.
    /// </summary>
    private static TdtResult<string> ParseFieldValue(OptionMatch inputOptionMatch,
        Field field, string fieldValue, int fieldIndex)
    {
        TdtResult<bool> characterSetResult = FieldValidator.ValidateCharacterSet(fieldValue, field);
        if (characterSetResult.IsError)
        {
            return TdtResult<string>.Failure(characterSetResult.Error);
        }
        
        // Binary Scheme Level requires additional parsing, e.g. decoding bit fields to decimal numbers
        if (inputOptionMatch.Level.Type == LevelType.BINARY)
        {
            TdtResult<string> binaryFieldResult = ParseBinaryField(inputOptionMatch, field, fieldValue, fieldIndex);
            if (binaryFieldResult.IsError)
            {
                return TdtResult<string>.Failure(binaryFieldResult.Error);
            }

            fieldValue = binaryFieldResult.Value;
        }
            
        // Check for decimal constraints if a field value has been populated
        if (fieldValue != "")
        {
            TdtResult<bool> minimumValueResult = FieldValidator.ValidateDecimalMinimum(fieldValue, field);
            if (minimumValueResult.IsError)
            {
                return TdtResult<string>.Failure(minimumValueResult.Error);
            }
                
            TdtResult<bool> maximumValueResult = FieldValidator.ValidateDecimalMaximum(fieldValue, field);
            if (maximumValueResult.IsError)
            {
                return TdtResult<string>.Failure(maximumValueResult.Error);
            }
        }

        return TdtResult<string>.Ok(fieldValue);
    }

    /// <summary>
    /// The choice between the date decoder and the general decoder depends only on the field name.
    /// The level's other settings play no part.
    /// </summary>
    private static TdtResult<string> ParseBinaryField(OptionMatch inputOptionMatch, Field field, string fieldValue, int fieldIndex)
    {
        if (DateFields.Contains(field.Name))
        {
            TdtResult<string> dateResult = DateEncoder.Decode(fieldValue);
            if (dateResult.IsError)
            {
                return TdtResult<string>.Failure(dateResult.Error);
            }

            fieldValue = dateResult.Value;
        }
        else
        {
            TdtResult<string> binaryFieldResult = BinaryProcessor.DecodeBinaryField(inputOptionMatch, field, fieldValue, fieldIndex);
            if (binaryFieldResult.IsError)
            {
                return TdtResult<string>.Failure(binaryFieldResult.Error);
            }

            fieldValue = binaryFieldResult.Value;
        }

        return TdtResult<string>.Ok(fieldValue);
    }

    /// <summary>
    /// Seq is parsed as an integer and used as a capture-group number. The lower bound of 1 keeps
    /// out group 0, which is the whole match.
    /// </summary>
    private static TdtResult<string> TryGetFieldValue(Match match, Field field)
    {
        int fieldIndex = int.Parse(field.Seq);
        if (fieldIndex < 1 || fieldIndex > match.Groups.Count)
        {
            return TdtResult<string>.Failure($"Unable to get field value because seq{fieldIndex} does not fall within the range of capture groups ({match.Groups.Count} groups were found).",
                TDTTranslationExceptions.TDTUndefinedField);
        }

        return TdtResult<string>.Ok(match.Groups[fieldIndex].Value);
    }
}
