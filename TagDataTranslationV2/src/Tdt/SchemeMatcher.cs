using TagDataTranslationV2.Enums;
using TagDataTranslationV2.Models;

namespace TagDataTranslationV2.Tdt;

internal static class SchemeMatcher
{
    /// <summary>
    /// Maps every scheme to its first level whose prefixMatch starts the input, in resource order.
    /// A given tagLength drops schemes of another fixed length; schemes without one stay in.
    /// </summary>
    public static TdtResult<Dictionary<Scheme, Level>> Match(string epcIdentifier, Dictionary<string, string> parameters)
    {
        parameters.TryGetValue("tagLength", out string? tagLength);
        var candidates = new Dictionary<Scheme, Level>();
        foreach (Scheme scheme in Gs1TdtResources.Instance.Schemes)
        {
            if (tagLength != null && scheme.TagLength != null && scheme.TagLength.ToString() != tagLength)
            {
                continue;
            }

            Level? level = scheme.Levels.Find(l => l.PrefixMatch != null && epcIdentifier.StartsWith(l.PrefixMatch, StringComparison.Ordinal));
            if (level != null)
            {
                candidates[scheme] = level;
            }
        }

        return candidates.Count > 0
            ? TdtResult<Dictionary<Scheme, Level>>.Ok(candidates)
            : TdtResult<Dictionary<Scheme, Level>>.Failure($"No scheme matches {epcIdentifier}", TDTTranslationExceptions.TDTSchemeNotFound);
    }
}
