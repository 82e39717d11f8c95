using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace HarmonyCommon.Models.Settings;

/// <summary>
/// A GPIO port with a level. Orders 1 and 2 let subclasses place fields before and after them.
/// </summary>
public class SettingsGpio : SettingsBase
{
    [Required]
    [DisplayName("Port number")]
    [Description("Number of the GPIO port")]
    [Display(Order = 1)]
    public int PortNumber { get; set; }

    [Required]
    [DisplayName("Level")]
    [Description("Level of the GPIO port: high (true) or low (false)")]
    [Display(Order = 2)]
    public bool Level { get; set; }
}
