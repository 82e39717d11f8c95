/*
 * Settings for one antenna port: a required, unique port number starting from 1, an enabled flag,
 * and the inherited output power and sensitivity for that port.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using HarmonyCommon.Models.SettingAttributes;

namespace HarmonyCommon.Models.Settings;

public class SettingsRfidAntenna : SettingsRfidBase
{
    /// <summary>
    /// Because this is a non-nullable int, an unset port reads as 0, and [Required] accepts that,
    /// since it only rejects null.
    /// </summary>
    [DisplayName("Antenna port")]
    [Description("Number of the antenna port, starting from 1")]
    [Required]
    [DefaultValue(1)]
    [Unique]
    public int AntennaId { get; set; }

    [DisplayName("Enabled")]
    [Description("Whether the antenna port is enabled or not")]
    [Required]
    [DefaultValue(true)]
    public bool? Enabled { get; set; }
}
