/*
 * One chip model in a designer's list. TmnDecimal parses TmnHex once and caches the result.
 */
using System.Globalization;

namespace HarmonyCommon.Models.ElectronicProductCode.Mdid;

public class TagModel
{
    private uint? tmnDecimal;
    public string? TmnHex { get; set; }
    public string? TmnBinary { get; set; }
    public string? ModelName { get; set; }
    public string? ProductUrl { get; set; }
    public uint? TmnDecimal
    {
        get
        {
            if (tmnDecimal.HasValue) { return tmnDecimal; }
            // Parsed as hex, so "0B2" gives 178. A failed or null parse returns null and caches
            // nothing.
            if (!uint.TryParse(TmnHex, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out var value)) { return null; }
            tmnDecimal = value;
            return value;
        }
    }
}
