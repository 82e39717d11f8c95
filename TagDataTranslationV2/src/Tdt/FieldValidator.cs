/*
 * Checks a field value against its optional constraints: a regex character set and inclusive
 * decimal minimum and maximum bounds. Each check passes when its constraint is absent.
 * ValidateNewFieldValue runs all three checks in order and returns the first failure.
 */
using System.Numerics;
using System.Text.RegularExpressions;
using TagDataTranslationV2.Enums;
using TagDataTranslationV2.Interfaces;
using TagDataTranslationV2.Models;

namespace TagDataTranslationV2.Tdt;

internal static class FieldValidator
{
    /// <summary>
    /// The character set is used as a regex with Regex.IsMatch, so the value passes if the pattern
    /// matches anywhere in it, unless the pattern itself is anchored.
    /// </summary>
    public static TdtResult<bool> ValidateCharacterSet(string fieldValue, IFieldValueConstraints fieldValueConstraints)
    {
        if (fieldValueConstraints.HasCharacterSet && !Regex.IsMatch(fieldValue, fieldValueConstraints.CharacterSet))
        {
            return TdtResult<bool>.Failure($"Field value '{fieldValue}' falls outside the range of '{fieldValueConstraints.CharacterSet}'.", TDTTranslationExceptions.TDTFieldOutsideCharacterSet);
        }

        return TdtResult<bool>.Ok(true);
    }

    public static TdtResult<bool> ValidateDecimalMinimum(string fieldValue, IFieldValueConstraints fieldValueConstraints)
    {
        if (!fieldValueConstraints.HasDecimalMinimum)
        {
            return TdtResult<bool>.Ok(true);
        }

        // BigInteger allows numbers of any length, so long digit strings parse. Text that is not a
        // number is reported with the TDTNumericOverflow code.
        if (!BigInteger.TryParse(fieldValue, out var fieldValueNumber))
        {
            return TdtResult<bool>.Failure($"Field value '{fieldValue}' is not a valid number.", TDTTranslationExceptions.TDTNumericOverflow);
        }

        // The bound is parsed again on every call. The comparison is inclusive: with a minimum of
        // "1", the value "1" passes and "0" fails.
        if (fieldValueNumber < BigInteger.Parse(fieldValueConstraints.DecimalMinimum))
        {

            return TdtResult<bool>.Failure(
                $"Field value '{fieldValue}' falls below the DecimalMinimum ({fieldValueConstraints.DecimalMinimum}).",
                TDTTranslationExceptions.TDTFieldBelowMinimum);
        }

        return TdtResult<bool>.Ok(true);
    }

    public static TdtResult<bool> ValidateDecimalMaximum(string fieldValue, IFieldValueConstraints fieldValueConstraints)
    {
        if (!fieldValueConstraints.HasDecimalMaximum)
        {
            return TdtResult<bool>.Ok(true);
        }

        if (!BigInteger.TryParse(fieldValue, out var fieldValueNumber))
        {
            return TdtResult<bool>.Failure($"Field value '{fieldValue}' is not a valid number.", TDTTranslationExceptions.TDTNumericOverflow);
        }

        if (fieldValueNumber > BigInteger.Parse(fieldValueConstraints.DecimalMaximum))
        {
            return TdtResult<bool>.Failure(
                $"Field value '{fieldValue}' exceeds the DecimalMaximum ({fieldValueConstraints.DecimalMaximum}).",
                TDTTranslationExceptions.TDTFieldAboveMaximum);
        }

        return TdtResult<bool>.Ok(true);
    }

    /// <summary>
    /// Example: with a minimum of "0" and a maximum of "999", the value "1000" passes the character
    /// set and the minimum, then fails with TDTFieldAboveMaximum.
    /// </summary>
    public static TdtResult<bool> ValidateNewFieldValue(string fieldValue, IFieldValueConstraints fieldValueConstraints)
    {
        var characterSetResult = ValidateCharacterSet(fieldValue, fieldValueConstraints);
        if (!characterSetResult.IsSuccess) return characterSetResult;

        var minValueResult = ValidateDecimalMinimum(fieldValue, fieldValueConstraints);
        if (!minValueResult.IsSuccess) return minValueResult;

        var maxValueResult = ValidateDecimalMaximum(fieldValue, fieldValueConstraints);
        if (!maxValueResult.IsSuccess) return maxValueResult;

        return TdtResult<bool>.Ok(true);
    }
}
