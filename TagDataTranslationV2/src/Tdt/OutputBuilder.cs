/*
 * Builds the output string by walking the output option's grammar from left to right. Quoted
 * tokens are copied without their quotes. Every other token is looked up in the parameters, with
 * "uriStem" falling back to a default. At the binary level, values are encoded first: encodedAI
 * from the option's encoded AIs, date fields with DateEncoder, and everything else with
 * BinaryProcessor. Tokens are joined with no separator, and the first failure ends the build.
 */
using System.Text;
using System.Text.RegularExpressions;
using TagDataTranslationV2.Enums;
using TagDataTranslationV2.EncodedAiFunctions;
using TagDataTranslationV2.Models;

namespace TagDataTranslationV2.Tdt;

internal static class OutputBuilder
{
    /// <summary>
    /// Example: the grammar "'abc' x '.' y" with x=1 and y=2 produces "abc1.2".
    /// </summary>
    public static TdtResult<string> Build(OptionMatch outputOptionMatch, Dictionary<string, string> parameters, bool convertBinaryToHex)
    {
        // Split the grammar string into its segments
        IEnumerable<string> grammarEntries = GetGrammarEntries(outputOptionMatch.Option.Grammar);
        StringBuilder output = new StringBuilder();
        
        foreach (string grammarEntry in grammarEntries)
        {
            // If the grammar starts and ends with apostrophes( ' ), it is a fixed string that can be copied directly to the output
            if (IsFixedLiteralString(grammarEntry))
            {
                AppendLiteralString(output, grammarEntry);
                continue;
            }

            // On failure the helper fills failureResult, which is returned as it is. On success
            // that out value is null and is not read.
            if (!TryHandleGrammarEntry(grammarEntry, parameters, outputOptionMatch, output, out TdtResult<string> failureResult))
            {
                return failureResult;
            }
        }
        
        return TdtResult<string>.Ok(output.ToString());
    }

    private static void AppendLiteralString(StringBuilder output, string grammarEntry)
    {
        // Drops the first and last characters, which are the enclosing apostrophes.
        string literalString = grammarEntry[1..^1];
        output.Append(literalString);
    }

    private static bool TryHandleGrammarEntry(string grammarEntry, Dictionary<string, string> parameters,
        OptionMatch outputOptionMatch, StringBuilder output, out TdtResult<string> failureResult)
    {
        failureResult = null!;
        // encodedAI is the only token allowed to be missing from the parameters, since EncodeAIs
        // builds its value from the option's encoded AIs.
        if (!TryGetGrammarValue(grammarEntry, parameters, out var grammarValue) && grammarEntry != "encodedAI")
        {
            failureResult = TdtResult<string>.Failure($"Grammar entry {grammarEntry} was not found in the parameters.",
                TDTTranslationExceptions.TDTUndefinedField);
            return false;
        }

        // Only a dataToggle of "0" is accepted. At the binary level it is appended unencoded as
        // the single character "0".
        if (grammarEntry == "dataToggle" && grammarValue != "0")
        {
            failureResult = TdtResult<string>.Failure(
                "Encoding additional AIDC data is currently not supported.", null);
            return false;
        }

        // At levels other than binary, the parameter value is appended exactly as given.
        if ((outputOptionMatch.Level.Type == LevelType.BINARY) && grammarEntry != "dataToggle")
        {
            TdtResult<string> encodeResult = EncodeGrammarEntry(grammarEntry, outputOptionMatch, ref grammarValue!, parameters);
            if (encodeResult.IsError)
            {
                failureResult = TdtResult<string>.Failure(encodeResult.Error);
                return false;
            }
        }

        output.Append(grammarValue);
        return true;
    }
    
    private static IEnumerable<string> GetGrammarEntries(string grammar)
    {
        // A quoted token may contain spaces and is kept whole; any other run of non-whitespace
        // characters is one token.
        return Regex.Matches(grammar, @"'[^']*'|\S+").Select(match => match.Value);
    }

    private static bool TryGetGrammarValue(string grammarEntry, Dictionary<string, string> parameters, out string? value)
    {
        if (parameters.TryGetValue(grammarEntry, out value))
        {
            return true;
        }

        // A value given in the parameters takes precedence. The default URI stem is used only when
        // none was supplied.
        if (grammarEntry.Equals("uriStem"))
        {
            value = Gs1TdtResources.Instance.DefaultDigitalLinkUriStem;
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Each branch writes the encoded text back through grammarValue and also returns it. The
    /// caller appends grammarValue.
    /// </summary>
    private static TdtResult<string> EncodeGrammarEntry(string grammarEntry, OptionMatch outputOptionMatch, ref string grammarValue, Dictionary<string, string> parameters)
    {
        switch (grammarEntry)
        {
            case "encodedAI":
                return EncodeAIs(outputOptionMatch, ref grammarValue, parameters);
            // These are the same date field names FieldParser decodes with DateEncoder, so both
            // directions treat them alike.
            case "prodDate" or "packDate" or "bestBeforeDate" or "sellByDate" or "expDate" or "firstFreezeDate" or "harvestDate":
                TdtResult<string> dateFieldResult = DateEncoder.Encode(grammarValue);
                if (dateFieldResult.IsError)
                {
                    return TdtResult<string>.Failure(dateFieldResult.Error);
                }

                grammarValue = dateFieldResult.Value;
                return TdtResult<string>.Ok(grammarValue);
            default:
                return ProcessBinaryGrammarEntry(grammarEntry, ref grammarValue, outputOptionMatch);
        }
    }

    /// <summary>
    /// Joins the AiEncoder output for each encoded AI in the option's order. A missing parameter
    /// for any of them fails the whole entry.
    /// </summary>
    private static TdtResult<string> EncodeAIs(OptionMatch outputOptionMatch, ref string grammarValue, Dictionary<string, string> parameters)
    {
        StringBuilder sb = new();
        foreach (EncodedAI encodedAI in outputOptionMatch.Option.EncodedAIs)
        {
            if (!parameters.TryGetValue(encodedAI.Name, out string? encodedAIValue))
            {
                return TdtResult<string>.Failure("Unable to find value for encodedAi with name: " + encodedAI.Name);
            }

            TdtResult<string> aiEncodeResult = AiEncoder.Encode(encodedAI.AI, encodedAIValue);
            if (aiEncodeResult.IsError)
            {
                return TdtResult<string>.Failure(aiEncodeResult.Error);
            }
            
            sb.Append(aiEncodeResult.Value);
        }
        
        grammarValue = sb.ToString();
        return TdtResult<string>.Ok(grammarValue);
    }

    /// <summary>
    /// All grammar entries at the binary level that are neither dates nor encodedAI go through
    /// BinaryProcessor.EncodeGrammarEntry.
    /// </summary>
    private static TdtResult<string> ProcessBinaryGrammarEntry(string grammarEntry, ref string grammarValue, OptionMatch outputOptionMatch)
    {
        TdtResult<string> result = BinaryProcessor.EncodeGrammarEntry(grammarEntry, grammarValue, outputOptionMatch);
        if (result.IsError)
        {
            return TdtResult<string>.Failure(result.Error);
        }

        grammarValue = result.Value;
        return TdtResult<string>.Ok(grammarValue);
    }
    
    /// <summary>
    /// A token counts as a literal only if it both starts and ends with an apostrophe.
    /// </summary>
    private static bool IsFixedLiteralString(string grammarEntry) => grammarEntry.StartsWith('\'') && grammarEntry.EndsWith('\'');
}
