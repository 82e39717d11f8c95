/*
 * Holds the scheme, level and option picked for one EPC identifier, next to that identifier.
 */
namespace TagDataTranslationV2.Models;

public class OptionMatch
{
    public Scheme Scheme { get; set; }
    public Level Level { get; set; }
    public Option Option { get; set; }
    public string EpcIdentifier { get; set; }
}
