/*
 * GPO behaviour settings whose attributes describe each field as it is shown and checked:
 * ActionType is required and placed by Order -10 ahead of Duration's 10.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.SettingAttributes;

namespace HarmonyCommon.Models.Settings;

public class SettingsActionGpoBehaviour: SettingsGpio
{
    [Required]
    [DisplayName("Action type")]
    [Description("Action type that will drive this behaviour")]
    [Display(Order = -10)]
    public ReadPointActionType ActionType { get; set; }
    
    /// <summary>
    /// Optional; when set, DataAnnotations validation limits it to 0–10000 milliseconds.
    /// </summary>
    [DisplayName("Duration")]
    [Description("Duration of the GPO state change before it reverts back to its previous state")]
    [UnitOfMeasure("milliseconds")]
    [Range(0, 10000)]
    [Display(Order = 10)]
    public int? Duration { get; set; }
}
