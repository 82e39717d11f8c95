/*
 * Picks the scheme, level and option that describe an input identifier, then finds the matching
 * option at the requested output level. Input matching tries three steps in turn. A single option
 * chosen by the scheme's option-key parameter wins at once. Otherwise, the first option-key match
 * whose pattern fits the identifier is used. Failing that, the first option whose pattern fits is
 * taken from the candidates, visited in PrefixMatch order. Each successful input match also writes
 * the scheme name into the parameters under "schemename".
 */
using System.Text.RegularExpressions;
using TagDataTranslationV2.Enums;
using TagDataTranslationV2.Models;

namespace TagDataTranslationV2.Tdt;

internal static class OptionMatcher
{
    /// <summary>
    /// The parameters dictionary is both read, to find option keys, and written, to set
    /// "schemename". The caller's dictionary therefore changes on success.
    /// </summary>
    public static TdtResult<OptionMatch> MatchInput(Dictionary<Scheme, Level> candidates, string epcIdentifier, Dictionary<string, string> parameters)
    {
        // Candidates with larger PrefixMatch values are given preference
        candidates = candidates.OrderByDescending(candidate => candidate.Value.PrefixMatch).ToDictionary(
            candidate => candidate.Key,
            candidate => candidate.Value);
        
        // Find all options with matching optionKey in the parameters
        List<OptionMatch> optionKeyMatches = new List<OptionMatch>();
        foreach (var candidate in candidates)
        {
            var optionMatch = TryMatchOptionByOptionKey(candidate, parameters, epcIdentifier);
            if (optionMatch is not null)
            {
                optionKeyMatches.Add(optionMatch);
            }
        }

        // Return a single matching option that is defined by the optionKey key parameters
        if (optionKeyMatches.Count == 1)
        {
            parameters["schemename"] = optionKeyMatches[0].Scheme.Name;
            return TdtResult<OptionMatch>.Ok(optionKeyMatches[0]);
        }
       
        // Match options using the provided input pattern
        var optionPatternMatch = optionKeyMatches.Find(optionMatch =>
            Regex.IsMatch(epcIdentifier, optionMatch.Option.Pattern));

        if (optionPatternMatch is not null)
        {
            parameters["schemename"] = optionPatternMatch.Scheme.Name;
            return TdtResult<OptionMatch>.Ok(optionPatternMatch);
        }

        // Fallback when option keys settle nothing: any option whose pattern matches is accepted,
        // whatever the parameters say.
        foreach (var candidate in candidates)
        {
            var optionMatch = TryMatchOptionByPattern(candidate, epcIdentifier);
            if (optionMatch is not null)
            {
                parameters["schemename"] = optionMatch.Scheme.Name;
                return TdtResult<OptionMatch>.Ok(optionMatch);
            }
        }
        
        
        return TdtResult<OptionMatch>.Failure("No Option could be found via the optionKey or matching the pattern",
            TDTTranslationExceptions.TDTOptionNotFound);
    }

    /// <summary>
    /// The output stays in the input's scheme. The first level of the requested type is used, and
    /// the option is linked by equal OptionKey. EpcIdentifier is not set on the returned match.
    /// </summary>
    public static TdtResult<OptionMatch> MatchOutput(OptionMatch inputOptionMatch, LevelType outputFormatType)
    {
        // Find an Output Level in the Scheme that matches the defined Output Level Type
        Level? outputLevel = inputOptionMatch.Scheme.Levels.Find(level => level.Type == outputFormatType);
        if (outputLevel is null)
        {
            return TdtResult<OptionMatch>.Failure("Unable to find output level.",
                TDTTranslationExceptions.TDTLevelNotFound);
        }

        // Find an Output Option with the same OptionKey as the input Option
        Option? outputOption = outputLevel.Options.Find(option => option.OptionKey == inputOptionMatch.Option.OptionKey);
        if (outputOption is null)
        {
            return TdtResult<OptionMatch>.Failure("Unable to find output option.",
                TDTTranslationExceptions.TDTOptionNotFound);
        }

        return TdtResult<OptionMatch>.Ok(new OptionMatch
        {
            Scheme = inputOptionMatch.Scheme,
            Level = outputLevel,
            Option = outputOption
        });
    }
    
    /// <summary>
    /// Returns null when the scheme has no option key, the parameter is missing, or no option in
    /// the level carries that key.
    /// </summary>
    private static OptionMatch? TryMatchOptionByOptionKey(KeyValuePair<Scheme, Level> candidate, Dictionary<string, string> parameters, string epcIdentifier)
    {
        var (scheme, level) = candidate;
        
        Option? option = MatchOptionsByOptionKey(scheme, level, parameters);
        if (option is null)
        {
            return null;
        }

        return new OptionMatch
        {
            Scheme = scheme,
            Level = level,
            Option = option,
            EpcIdentifier = epcIdentifier
        };
    }

    private static OptionMatch? TryMatchOptionByPattern(KeyValuePair<Scheme, Level> candidate, string epcIdentifier)
    {
        var (scheme, level) = candidate;
        
        Option? option = MatchOptionsByPattern(level, epcIdentifier);
        if (option is null)
        {
            return null;
        }

        return new OptionMatch
        {
            Scheme = scheme,
            Level = level,
            Option = option,
            EpcIdentifier = epcIdentifier
        };
    }

    /// <summary>
    /// Example: if the parameter named by scheme.OptionKey holds "7", the first option of this
    /// level whose OptionKey is "7" is returned.
    /// </summary>
    private static Option? MatchOptionsByOptionKey(Scheme scheme, Level level, Dictionary<string, string> parameters)
    {
        string parameterOptionValue;
        if (scheme.HasOptionKey && parameters.TryGetValue(scheme.OptionKey, out parameterOptionValue!))
        {
            return level.Options.Find(option => option.OptionKey == parameterOptionValue);
        }

        return null;
    }

    private static Option? MatchOptionsByPattern(Level level, string epcIdentifier)
    {
        // The first option in list order whose pattern matches is returned. Later options are not
        // tried.
        return level.Options.Find(option => Regex.IsMatch(epcIdentifier, option.Pattern));
    }
}
