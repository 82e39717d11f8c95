/*
 * Turns a raw reply line from a Keyence reader into BarcodeActionParameters. A line of exactly
 * three colon-separated parts is read as a numeric type code, a sub-code and the data. The type
 * code picks a name from BarcodeTypes, and for Ean, Code128 and Gs1DataBar the sub-code picks a
 * more specific name from the matching table. That name is then mapped onto the shared BarcodeType
 * enum. Any other shape is passed through whole, with only Value set.
 */
using HarmonyCommon.Models.ReadPoints.Actions;

namespace HarmonyReaderCommon.Peripherals.Keyence;

public static class KeyenceBarcodeTypes
{
    /// <summary>
    /// Position in this list is the reader's numeric type code, so "0" is Code39 and "5" is
    /// Code128; reordering it changes every mapping. Each access builds a new array, as does each
    /// access to the tables below.
    /// </summary>
    private static string[] BarcodeTypes =>
    [
        "Code39", "ITF", "2Of5", "CodaBar", "Ean", "Code128", "Coop2Of5", "NoSetting", "Code93", "Gs1DataBar"
    ];

    private static Dictionary<string, string> EanTypes => new ()
    {
        {"A", "UPC-A"},
        {"B", "UPC-E"},
        {"D", "EAN/JAN-8"},
        {"E", "EAN/JAN-13"},
    };

    private static Dictionary<string, string> Code128Types => new ()
    {
        {"0", "Code128"},
        {"1", "Ean128"},
        {"A", "GS1-128WithLinkFlag"}
    };

    private static Dictionary<string, string> Gs1DataBarTypes => new ()
    {
        {"1", "Gs1DataBarExpanded"},
        {"2", "Gs1DataBarExpandedStacked"},
        {"3", "RssLimited"},
        {"4", "Gs1DataBarOmnidirectional"},
        {"5", "Gs1DataBarStackedOmnidirectional"},
        {"A", "Gs1DataBarExpandedWithLinkFlag"},
        {"B", "Gs1DataBarExpandedStackedWithLinkFlag"},
        {"C", "Gs1DataBarLimitedWithLinkFlag"},
        {"D", "Gs1DataBarOmnidirectionalWithLinkFlag"},
        {"E", "Gs1DataBarStackedOmnidirectionalWithLinkFlag"},
    };

    public static BarcodeActionParameters ParseBarcode(string value)
    {
        // Split on every colon, so data that itself contains a colon gives more than three parts.
        var parts = value.Split(":");
        // A line with no colon, an empty string or data containing a colon all fall back to the
        // raw string.
        if (parts.Length != 3)
        {
            return new BarcodeActionParameters { Value = value };
        }
        
        // Example: "5:0:ABC" picks Code128, sub-code "0" gives the name Code128, which converts to
        // BarcodeType.Code128, and Value becomes "ABC".
        var barcodeType = ParseBarcodeType(parts[0], parts[1]);
        var harmonyBarcodeType = ConvertToHarmonyBarcodeType(barcodeType);
        
        return new BarcodeActionParameters
        {
            Value = parts[2],
            Type = harmonyBarcodeType
        };
    }
    
    private static string ParseBarcodeType(string type, string additionalInformation)
    {
        // A non-numeric type yields an empty name, which later maps to Undefined.
        if (!int.TryParse(type, out var typeIndex))
        {
            return string.Empty;
        }
        
        // Only the three families with tables use the sub-code; for the others it is ignored. A
        // type code outside 0 to 9 or a sub-code missing from its table makes the lookup throw,
        // and ParseBarcode does not catch it.
        return BarcodeTypes[typeIndex] switch
        {
            "Ean" => EanTypes[additionalInformation],
            "Code128" => Code128Types[additionalInformation],
            "Gs1DataBar" => Gs1DataBarTypes[additionalInformation],
            _ => BarcodeTypes[typeIndex]
        };
    }
    
    /// <summary>
    /// Several reader variants collapse to one BarcodeType, and unlisted names fall back to
    /// Undefined.
    /// </summary>
    private static BarcodeType ConvertToHarmonyBarcodeType(string barcodeType)
    {
        // Example: "9:2:..." yields the name Gs1DataBarExpandedStacked, which becomes
        // Gs1DataBarExpanded here.
        return barcodeType switch
        {
            "Code39" => BarcodeType.Code39,
            "ITF" => BarcodeType.Undefined,
            "2Of5" => BarcodeType.Discrete2Of5,
            "CodaBar" => BarcodeType.Codabar,
            "UPC-A" => BarcodeType.UpcA,
            "UPC-E" => BarcodeType.UpcE0,
            "EAN/JAN-8" => BarcodeType.Ean8,
            "EAN/JAN-13" => BarcodeType.Ean13,
            "Code128" => BarcodeType.Code128,
            "Ean128" => BarcodeType.Ean128,
            "GS1-128WithLinkFlag" => BarcodeType.Ean128,
            "Coop2Of5" => BarcodeType.Code2of5Coopletter,
            "NoSetting" => BarcodeType.Undefined,
            "Code93" => BarcodeType.Code93,
            "Gs1DataBarExpanded" => BarcodeType.Gs1DataBarExpanded,
            "Gs1DataBarExpandedStacked" => BarcodeType.Gs1DataBarExpanded,
            "RssLimited" => BarcodeType.Gs1DataBarLimited,
            "Gs1DataBarOmnidirectional" => BarcodeType.Gs1DataBar,
            "Gs1DataBarStackedOmnidirectional" => BarcodeType.Gs1DataBar,
            "Gs1DataBarExpandedWithLinkFlag" => BarcodeType.Gs1DataBarExpanded,
            "Gs1DataBarExpandedStackedWithLinkFlag" => BarcodeType.Gs1DataBar,
            "Gs1DataBarLimitedWithLinkFlag" => BarcodeType.Gs1DataBarLimited,
            "Gs1DataBarOmnidirectionalWithLinkFlag" => BarcodeType.Gs1DataBar,
            "Gs1DataBarStackedOmnidirectionalWithLinkFlag" => BarcodeType.Gs1DataBar,
            _ => BarcodeType.Undefined
        };
    }
}
