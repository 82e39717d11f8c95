/*
 * Low duty-cycle timing in milliseconds: how long the field must stay empty before the mode
 * starts, and how often the field is then checked for tags.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using HarmonyCommon.Models.SettingAttributes;

namespace HarmonyCommon.Models.Settings;

public class SettingsRfidLowDutyCycle : SettingsBase
{
    /// <summary>
    /// Both fields are non-nullable ints, so an unset value is 0 ms, and that value passes both
    /// Required and the 0 to int.MaxValue range.
    /// </summary>
    [Required]
    [DisplayName("Empty field time-out")]
    [Description("Amount of time before entering low duty cycle mode")]
    [Range(0, int.MaxValue)]
    [UnitOfMeasure("milliseconds")]
    public int EmptyFieldTimeout { get; set; }
    
    [Required]
    [DisplayName("Field ping interval")]
    [Description("Amount of time between checking whether there are tags in the field")]
    [Range(0, int.MaxValue)]
    [UnitOfMeasure("milliseconds")]
    public int FieldPingInterval { get; set; }
}
