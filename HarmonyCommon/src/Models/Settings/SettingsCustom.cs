using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace HarmonyCommon.Models.Settings;

/// <summary>
/// One key/value row of the custom settings table.
/// </summary>
public class SettingsCustom : SettingsBase
{
    [Required]
    [DisplayName("Key")]
    [Description("Name of the custom setting")]
    [Display(Order = 1)]
    public string Key { get; set; }

    [DisplayName("Value")]
    [Description("Value of the custom setting")]
    [Display(Order = 2)]
    public string Value { get; set; }
}
