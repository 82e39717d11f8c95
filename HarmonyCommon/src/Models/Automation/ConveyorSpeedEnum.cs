/*
 * Conveyor speeds valued inversely to their labels, 1 for "100%" to 4 for "40%"; 0 matches no
 * member.
 */
using System.ComponentModel.DataAnnotations;

namespace HarmonyCommon.Models.Automation;

public enum ConveyorSpeedEnum
{
    [Display(ShortName = "40%")]
    FortyPercent = 4,
    [Display(ShortName = "60%")]
    SixtyPercent = 3,
    [Display(ShortName = "80%")]
    EightyPercent = 2,
    [Display(ShortName = "100%")]
    HundredPercent = 1,
}
