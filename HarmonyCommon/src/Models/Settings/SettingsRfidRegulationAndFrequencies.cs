/*
 * Selects the reader's country, its frequency regulation and the active channels in MHz. Only the
 * regulation is marked Required, the country code is offered with auto-complete, and the Display
 * orders list country, regulation and then frequencies.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using HarmonyCommon.Constants;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.SettingAttributes;

namespace HarmonyCommon.Models.Settings;

public class SettingsRfidRegulationAndFrequencies : SettingsBase
{
    [DisplayName("Country code")]
    [Description("Select the readpoint's current country")]
    [Display(Order = 1)]
    [UseAutoComplete]
    public CountriesISO3166? CountryCode { get; set; }
    
    [DisplayName("Frequency regulation")]
    [Description("Select the frequency regulation configuration the reader should use")]
    [Required]
    [Display(Order = 2)]
    public FrequencyRegulationEnum? FrequencyRegulation { get; set; }
    
    /// <summary>
    /// Values are in MHz, with the same unit and type as
    /// FrequencyRegulationConfiguration.ChannelsInMhz.
    /// </summary>
    [DisplayName("Active frequencies")]
    [Description("Select active frequencies to prevent interference with other RFID readers")]
    [Display(Order = 3)]
    public List<decimal> ActiveFrequencies { get; set; }
}
