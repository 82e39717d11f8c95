/*
 * Settings section for GPIO: whether GPI changes are sent to the backend, which GPI port and level
 * start and which stop RFID reading, and the GPO levels set when the reader is configured.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace HarmonyCommon.Models.Settings;

public class SettingsGpioBehaviour : SettingsBase
{
    [DisplayName("GPI change action")]
    [Description("Send an action to the backend on every GPI change")]
    [Display(Order = 1)]
    public bool? GpiChangeActionEnabled { get; set; }

    [DisplayName("GPI start reading")]
    [Description("GPI port and level that start RFID reading")]
    [Display(Order = 2)]
    public SettingsGpio? GpiStartReadingBehaviour { get; set; }

    [DisplayName("GPI stop reading")]
    [Description("GPI port and level that stop RFID reading")]
    [Display(Order = 3)]
    public SettingsGpio? GpiStopReadingBehaviour { get; set; }

    /// <summary>
    /// A list of SettingsGpio, each pairing a GPO port number with the level to set on it.
    /// </summary>
    [DisplayName("Default GPO state")]
    [Description("GPO levels applied when the reader is configured")]
    [Display(Order = 4)]
    public List<SettingsGpio>? DefaultGpoState { get; set; }
}
