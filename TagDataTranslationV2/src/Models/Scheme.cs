/*
 * Newtonsoft.Json object model of a TDT scheme file: a scheme holds levels, a level holds options
 * and rules, and an option holds fields and encoded AIs. Properties without JsonProperty bind by
 * name, case-insensitively. The Has properties give false for a missing (null) value and, for the
 * lists, also for an empty one.
 */
using Newtonsoft.Json;
using TagDataTranslationV2.Enums;
using TagDataTranslationV2.Interfaces;

namespace TagDataTranslationV2.Models;

// The shapes of GS1's TDT 2.x JSON scheme files; keys not listed here are ignored.
public class EpcTagDataTranslationRoot
{
    /// <summary>
    /// The root key carries the tdt: prefix, so it cannot bind by property name.
    /// </summary>
    [JsonProperty("tdt:epcTagDataTranslation")]
    public EpcTagDataTranslation EpcTagDataTranslation { get; set; }
}

public class EpcTagDataTranslation
{
    public Scheme Scheme { get; set; }
}

public class Scheme
{
    public string Name { get; set; }
    public string OptionKey { get; set; }
    public bool HasOptionKey => OptionKey != null;
    /// <summary>
    /// Null means no fixed tag length, and SchemeMatcher then keeps the scheme for any requested
    /// tagLength; otherwise it compares the decimal text, e.g. 96 against "96".
    /// </summary>
    public int? TagLength { get; set; }
    [JsonProperty("level")]
    public List<Level> Levels { get; set; } = [];
}

public class Level
{
    public LevelType Type { get; set; }
    /// <summary>
    /// SchemeMatcher picks the first level whose prefix begins the input, by ordinal comparison; a
    /// null prefix never matches.
    /// </summary>
    public string PrefixMatch { get; set; }
    [JsonProperty("option")]
    public List<Option> Options { get; set; } = [];
    [JsonProperty("rule")]
    public List<Rule> Rules { get; set; }
    public bool HasRules => Rules is { Count: > 0 };
}

public class Option
{
    public string OptionKey { get; set; }
    public string Pattern { get; set; }
    public string Grammar { get; set; }
    [JsonProperty("field")]
    public List<Field> Fields { get; set; } = [];
    [JsonProperty("encodedAI")]
    public List<EncodedAI> EncodedAIs { get; set; }
    public bool HasEncodedAIs => EncodedAIs is { Count: > 0 };
}

public class Field : IFieldValueConstraints
{
    /// <summary>
    /// Text here, unlike Rule.Seq, which is numeric.
    /// </summary>
    public string Seq { get; set; }
    public string Name { get; set; }
    public string CharacterSet { get; set; }
    public string DecimalMinimum { get; set; }
    public string DecimalMaximum { get; set; }
    public string PadChar { get; set; }
    public string BitLength { get; set; }
    public Compaction? Compaction { get; set; }
    public PadDirection? PadDir { get; set; }
    public PadDirection? BitPadDir { get; set; }
    public int Length { get; set; }
    public bool HasPadChar => PadChar != null;
    public bool HasCompaction => Compaction != null;
    public bool HasBitPadDir => BitPadDir != null;
    public bool HasCharacterSet => CharacterSet != null;
    public bool HasDecimalMinimum => DecimalMinimum != null;
    public bool HasDecimalMaximum => DecimalMaximum != null;
}

public class Rule : IFieldValueConstraints
{
    /// <summary>
    /// RuleApplier runs the rules of one type in ascending Seq.
    /// </summary>
    public int Seq { get; set; }
    public RuleType Type { get; set; }
    public string NewFieldName { get; set; }
    /// <summary>
    /// A call text such as SUBSTR(x,0,5) that RuleApplier parses and evaluates; the result is
    /// stored under NewFieldName.
    /// </summary>
    public string Function { get; set; }
    public string CharacterSet { get; set; }
    public string DecimalMinimum { get; set; }
    public string DecimalMaximum { get; set; }
    public bool HasCharacterSet => CharacterSet != null;
    public bool HasDecimalMinimum => DecimalMinimum != null;
    public bool HasDecimalMaximum => DecimalMaximum != null;
}

public class EncodedAI
{
    public int Seq { get; set; }
    public string Name { get; set; }
    public string AI { get; set; }
}
