/*
 * Turns the output-format text into a LevelType with Enum.TryParse, which is case-sensitive here
 * and also accepts numeric strings.
 */
using TagDataTranslationV2.Enums;
using TagDataTranslationV2.Models;

namespace TagDataTranslationV2.Tdt;

internal static class OutputFormatParser
{
    public static TdtResult<LevelType> Parse(string outputFormat)
    {
        if (Enum.TryParse(outputFormat, out LevelType outputFormatType))
        {
            return TdtResult<LevelType>.Ok(outputFormatType);
        }
        
        return TdtResult<LevelType>.Failure("Invalid outputFormat: " + outputFormat);
    }
}
