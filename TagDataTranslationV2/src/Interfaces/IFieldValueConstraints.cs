/*
 * Character-set and decimal-range constraints that fields and rules share, each with a flag saying
 * whether it is set.
 */
namespace TagDataTranslationV2.Interfaces;

public interface IFieldValueConstraints
{
    string CharacterSet { get; }
    bool HasCharacterSet { get; }
    string DecimalMinimum { get; }
    bool HasDecimalMinimum { get; }
    string DecimalMaximum { get; }
    bool HasDecimalMaximum { get; }
}
