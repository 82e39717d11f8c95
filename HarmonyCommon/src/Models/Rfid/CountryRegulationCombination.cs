/*
 * Pairs an ISO 3166 country code string with a frequency regulation and free-form additional
 * information.
 */
using HarmonyCommon.Enums;

namespace HarmonyCommon.Models.Rfid;

public class CountryRegulationCombination
{
    public string CountryIso3166 { get; set; }
    public FrequencyRegulationEnum FrequencyRegulation { get; set; }
    public string AdditionalInformation { get; set; }
}
