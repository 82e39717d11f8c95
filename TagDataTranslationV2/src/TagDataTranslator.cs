/*
 * Translates an EPC identifier from one representation to another by chaining a parse stage and a
 * build stage. Each stage is a sequence of steps that return TdtResult, stopping at the first
 * error and passing its message up unchanged. Parsing turns the input and a parameter list into a
 * field dictionary plus the matched option. Building picks the option at the requested output
 * level, applies format rules and renders the string, optionally as hex. The class also offers
 * hex/binary helpers and a GCP length lookup over the shared resource tables.
 */
using System.Text;

using TagDataTranslationV2.Enums;
using TagDataTranslationV2.Models;
using TagDataTranslationV2.Tdt;

namespace TagDataTranslationV2;

public class TagDataTranslator
{
    private readonly Gs1TdtResources gs1TdtResources;

    public TagDataTranslator()
    {
        this.gs1TdtResources = Gs1TdtResources.Instance;
    }

    /// <summary>
    /// The input must be non-empty. The parameters and input option produced by ParseInput go
    /// straight to BuildOutput, so both stages can also be called separately with the same values.
    /// </summary>
    public TdtResult<string> Translate(
        string epcIdentifier,
        string parameterList,
        string outputFormat,
        bool convertBinaryToHex = false)
    {
        if (string.IsNullOrEmpty(epcIdentifier))
        {
            return TdtResult<string>.Failure("epcIdentifier cannot be empty");
        }
        var parseResult = this.ParseInput(epcIdentifier, parameterList);
        if (parseResult.IsError)
        {
            return TdtResult<string>.Failure(parseResult.Error);
        }
        var (parameters, inputOptionMatch) = parseResult.Value;
        var outputResult = this.BuildOutput(inputOptionMatch, parameters, outputFormat, convertBinaryToHex);
        if (outputResult.IsError)
        {
            return TdtResult<string>.Failure(outputResult.Error);
        }
        return TdtResult<string>.Ok(outputResult.Value);
    }

    /// <summary>
    /// The parameter list is parsed first because scheme and option matching read it. The
    /// identifier is then matched to candidate schemes and levels, and then to a single option
    /// whose match drives field extraction.
    /// </summary>
    public TdtResult<(Dictionary<string, string> Parameters, OptionMatch OptionMatch)> ParseInput(
        string epcIdentifier,
        string parameterList)
    {
        var parameterListResult = ParameterListParser.Parse(parameterList); 
        if (parameterListResult.IsError)
        {
            return TdtResult<(Dictionary<string, string> Parameters, OptionMatch OptionMatch)>.Failure(parameterListResult.Error);
        }
        var parameters = parameterListResult.Value;

        var schemeMatcherResult = SchemeMatcher.Match(epcIdentifier, parameters); 
        if (schemeMatcherResult.IsError)
        {
            return TdtResult<(Dictionary<string, string> Parameters, OptionMatch OptionMatch)>.Failure(schemeMatcherResult.Error);
        }
        var schemesToLevels = schemeMatcherResult.Value;
        
        var optionMatcherResult = OptionMatcher.MatchInput(schemesToLevels, epcIdentifier, parameters);
        if (optionMatcherResult.IsError)
        {
            return TdtResult<(Dictionary<string, string> Parameters, OptionMatch OptionMatch)>.Failure(optionMatcherResult.Error);
        }
        var inputOptionMatch = optionMatcherResult.Value;
        
        var fieldParserResult = FieldParser.Parse(inputOptionMatch, parameters); // extract fields
        if (fieldParserResult.IsError)
        {
            return TdtResult<(Dictionary<string, string> Parameters, OptionMatch OptionMatch)>.Failure(fieldParserResult.Error);
        }
        parameters = fieldParserResult.Value;

        // EXTRACT rules run only after the fields have been extracted, so they can work on those
        // values. Levels without rules skip this step.
        if (inputOptionMatch.Level.HasRules)
        {
            var ruleApplierResult = RuleApplier.Apply(inputOptionMatch.Level.Rules, RuleType.EXTRACT, parameters);
            if (ruleApplierResult.IsError)
            {
                return TdtResult<(Dictionary<string, string> Parameters, OptionMatch OptionMatch)>.Failure(ruleApplierResult.Error);
            }
            parameters = ruleApplierResult.Value;
        }

        return TdtResult<(Dictionary<string, string> Parameters, OptionMatch OptionMatch)>.Ok((parameters, inputOptionMatch));
    }

    public TdtResult<string> BuildOutput(
        OptionMatch inputOptionMatch,
        Dictionary<string, string> parameters,
        string outputFormat,
        bool convertBinaryToHex = false)
    {
        var outputFormatterResult = OutputFormatParser.Parse(outputFormat);
        if (outputFormatterResult.IsError)
        {
            return TdtResult<string>.Failure(outputFormatterResult.Error);
        }
        var levelType = outputFormatterResult.Value;

        // The output option is chosen from the input match together with the requested level type,
        // not by matching the input string again.
        var outputOptionMatchResult = OptionMatcher.MatchOutput(inputOptionMatch, levelType);
        if (outputOptionMatchResult.IsError)
        {
            return TdtResult<string>.Failure(outputOptionMatchResult.Error);
        }
        var outputOptionMatch = outputOptionMatchResult.Value;

        if (outputOptionMatch.Level.HasRules)
        {
            // FORMAT rules run before building, so any values they set are present in the
            // dictionary that OutputBuilder receives.
            var ruleApplierResult = RuleApplier.Apply(outputOptionMatch.Level.Rules, RuleType.FORMAT, parameters);
            if (ruleApplierResult.IsError)
            {
                return TdtResult<string>.Failure(ruleApplierResult.Error);
            }
            parameters = ruleApplierResult.Value;
        }
        
        var outputBuilderResult = OutputBuilder.Build(outputOptionMatch, parameters, convertBinaryToHex);
        if (outputBuilderResult.IsError)
        {
            return TdtResult<string>.Failure(outputBuilderResult.Error);
        }
        var output = outputBuilderResult.Value;

        // If the output level is binary and convertBinaryToHex is true,
        // convert the binary output to hexadecimal.
        if (convertBinaryToHex && outputOptionMatch.Level.Type == LevelType.BINARY)
        {
            // Hex conversion happens only when the output level is BINARY. For other levels the
            // flag reaches OutputBuilder but does not trigger this step.
            output = BinaryToHex(output);
        }
        
        return TdtResult<string>.Ok(output);
    }
    
    /// <summary>
    /// Expands each hex digit to four bits, most significant first, so "A3" becomes "10100011". A
    /// non-hex character makes Convert.ToInt16 throw a FormatException.
    /// </summary>
    public string HexToBinary(string hex)
    {
        var length = hex.Length;
        var sb = new StringBuilder(length * 4, length * 4);
        for (int i = 0; i < length; i++)
        {
            int decimalValue = Convert.ToInt16(hex.Substring(i, 1), 16);

            sb.Append(Convert.ToString(decimalValue, 2).PadLeft(4, '0'));
        }

        return sb.ToString();
    }

    public string BinaryToHex (string binary)
    {
        var length = binary.Length;

        // The binary string is right-padded with zeros up to a multiple of 16 bits, so the hex
        // result always has a multiple of four digits. For example, "101" becomes
        // "1010000000000000" and then "a000".
        if (length % 16 != 0)
        {
            var padding = 16 - (length % 16);

            binary = binary.PadRight(length + padding, '0');
            length = binary.Length;
        }

        int resultLength = length / 4;
        StringBuilder sb = new StringBuilder(resultLength, resultLength);
        
        for (int i = 0; i < length; i += 4)
        {
            int decimalValue = Convert.ToInt16(binary.Substring(i, 4), 2);

            // Convert.ToString with base 16 produces lowercase digits.
            sb.Append(Convert.ToString(decimalValue, 16));
        }

        return sb.ToString();
    }
    public GcpLengthLookupResult GetGcpLength(string identifier)
    {
        // Takes the first entry, in the dictionary's enumeration order, whose prefix starts the
        // identifier under ordinal comparison, so if several prefixes match, that order decides.
        // With no match, the default pair gives a null Prefix and a Length of 0.
        var result = this.gs1TdtResources.GcpPrefixLengths.FirstOrDefault(entry => identifier.StartsWith(entry.Key, StringComparison.Ordinal));
        return new GcpLengthLookupResult()
        {
            Prefix = result.Key,
            Length = result.Value
        };
    }
}
