using System.Collections.Generic;

namespace HarmonyCommon.Constants;

/// <summary>
/// ISO 3166-1 alpha-2 codes of the countries that share one frequency regulation, after the
/// source cited at RfidRegulatory.CountryRegulationCombinations (Zebra MC9500 International Legal
/// Usage Guide). Countries with their own rows there (e.g. FR, TR, NO for 916 MHz, JP, IN) are
/// added by RfidRegulatory itself. Each read returns a new array.
/// </summary>
public static class Countries
{
    /// <summary>
    /// ETSI EN 302 208, 865-868 MHz, licence-exempt: the EU and EEA states, Switzerland, the United
    /// Kingdom, the other European CEPT states and the Middle East and North African states that
    /// follow the ETSI band.
    /// </summary>
    public static IEnumerable<string> Etsi => new[]
    {
        "AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE", "GR", "HU", "IE", "IT",
        "LV", "LT", "LU", "MT", "NL", "PL", "PT", "RO", "SK", "SI", "ES", "SE",
        "IS", "LI", "NO", "CH", "GB",
        "AD", "AL", "BA", "MC", "MD", "ME", "MK", "RS", "SM",
        "AE", "EG", "JO", "KW", "OM", "QA", "SA", "TN"
    };

    /// <summary>
    /// ETSI EN 302 208, 865-868 MHz, where a licence or registration is required.
    /// </summary>
    public static IEnumerable<string> Etsi302208_865_LicenseRequired => new[]
    {
        "BY", "RU"
    };

    /// <summary>
    /// ETSI EN 302 208, 916-921 MHz with the first two channels (916.3 and 917.5 MHz).
    /// </summary>
    public static IEnumerable<string> Etsi302208_916_2Channel => new[]
    {
        "IT"
    };

    /// <summary>
    /// ETSI EN 302 208, 916-921 MHz with the first three channels (916.3, 917.5 and 918.7 MHz).
    /// France is added separately with its declaration note.
    /// </summary>
    public static IEnumerable<string> Etsi302208_916_3Channel => new[]
    {
        "DE"
    };

    /// <summary>
    /// FCC part 15.247, 902-928 MHz frequency hopping.
    /// </summary>
    public static IEnumerable<string> NorthAmerica => new[]
    {
        "US", "CA", "MX", "PR"
    };
}
