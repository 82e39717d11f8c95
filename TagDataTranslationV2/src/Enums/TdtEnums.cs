using System.Runtime.Serialization;

namespace TagDataTranslationV2.Enums;

// Member names equal the strings in GS1's TDT JSON files.
public enum LevelType { BINARY, TAG_ENCODING, PURE_IDENTITY, ELEMENT_STRING, GS1_AI_JSON, GS1_DIGITAL_LINK, TEI, BARE_IDENTIFIER, BARE_IDENTIFIER_ALT }

public enum RuleType { EXTRACT, FORMAT }

public enum PadDirection { LEFT, RIGHT }

/// <summary>Values are the bits per character.</summary>
public enum Compaction
{
    [EnumMember(Value = "5-bit")] FiveBit = 5,
    [EnumMember(Value = "6-bit")] SixBit = 6,
    [EnumMember(Value = "7-bit")] SevenBit = 7,
    [EnumMember(Value = "8-bit")] EightBit = 8
}

public enum TDTTranslationExceptions
{
    TDTSchemeNotFound,
    TDTLevelNotFound,
    TDTOptionNotFound,
    TDTUndefinedField,
    TDTFieldOutsideCharacterSet,
    TDTNumericOverflow,
    TDTFieldBelowMinimum,
    TDTFieldAboveMaximum
}
