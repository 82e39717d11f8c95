/*
 * Shared RFID power settings inherited by SettingsRfid and by each SettingsRfidAntenna. Output
 * power is limited to 0 to 36 dBm with a default of 20, and minimum sensitivity has no range or
 * default.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using HarmonyCommon.Models.SettingAttributes;

namespace HarmonyCommon.Models.Settings;

public class SettingsRfidBase : SettingsBase
{
    [DisplayName("Output power")]
    [Description("Output power of the reader")]
    [Range(0, 36)]
    [UnitOfMeasure("dBm")]
    [Explanation("The output power is the power that the reader transmits at the antenna port. It should be equal to or less than the legal allowed output power")]
    [DefaultValue(20)]
    public decimal? OutputPower { get; set; }

    [DisplayName("Minimum sensitivity")]
    [Description("Minimum sensitivity of the reader")]
    [UnitOfMeasure("dBm")]
    public decimal? MinimumSensitivity { get; set; }
}
