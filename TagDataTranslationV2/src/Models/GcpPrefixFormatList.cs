/*
 * Deserialization targets for the GCP prefix format list, plus GcpLengthLookupResult, which holds
 * one prefix with its GCP length; Entry starts empty, so a list with no entry key reads as empty
 * rather than null.
 */
namespace TagDataTranslationV2.Models;

// GS1's GCP prefix format list JSON: {"GCPPrefixFormatList":{"date":..,"entry":[{"prefix":..,"gcpLength":..}]}}
public class GcpPrefixFormatListRoot
{
    public GcpPrefixFormatList GcpPrefixFormatList { get; set; }
}

public class GcpPrefixFormatList
{
    public List<GcpPrefixFormatListEntry> Entry { get; set; } = [];
}

public class GcpPrefixFormatListEntry
{
    public string Prefix { get; set; }
    public int GcpLength { get; set; }
}

public class GcpLengthLookupResult
{
    public string Prefix { get; set; }
    public int Length { get; set; }
}
