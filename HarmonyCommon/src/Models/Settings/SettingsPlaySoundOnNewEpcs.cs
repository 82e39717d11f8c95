/*
 * Configures the tone played when a new EPC enters the field. Frequency is limited to 500 to 1300
 * Hz and duration to 100 to 1000 ms, and the Display orders put frequency first.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.SettingAttributes;

namespace HarmonyCommon.Models.Settings;

public class SettingsPlaySoundOnNewEpcs : SettingsBase
{
    [DisplayName("Frequency")]
    [Description("Frequency of the sound that will be played")]
    [UnitOfMeasure("Hz")]
    [Range(500, 1300)]
    [DefaultValue(1200)]
    [Display(Order = 1)]
    public int? Frequency { get; set; }
    
    [DisplayName("Duration")]
    [Description("Duration of the sound that will be played")]
    [UnitOfMeasure("ms")]
    [Range(100, 1000)]
    [DefaultValue(250)]
    [Display(Order = 2)]
    public int? Duration { get; set; }
}
