/*
 * One pre-read tag selection filter, made up of a target, a select action, a memory bank, a bit
 * pointer and length, a mask and a truncate flag. Unlike most settings classes, it does not derive
 * from SettingsBase, and every property is marked Required.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using HarmonyCommon.Models.SettingAttributes;

namespace HarmonyCommon.Models.Settings;

public class SettingsRfidTagFilter
{
    [Required]
    [DisplayName("Action target")]
    public SessionWithSl Target { get; set; }
    
    [Required]
    [DisplayName("Action")]
    public SelectAction Action { get; set; }
    
    [Required]
    [DisplayName("Memory bank")]
    public MemoryBank MemoryBank { get; set; }
    
    /// <summary>
    /// Pointer and Length are in bits, not words as in SettingsRfidIncludeMemory. For example, a
    /// pointer of 32 with a length of 16 covers bits 32 to 47.
    /// </summary>
    [Required]
    [DisplayName("Pointer")]
    [UnitOfMeasure("bit(s)")]
    public int Pointer { get; set; }
    
    [Required]
    [DisplayName("Length")]
    [UnitOfMeasure("bit(s)")]
    public int Length { get; set; }
    
    [Required]
    [DisplayName("Mask")]
    public string Mask { get; set; }
    
    [Required]
    [DisplayName("Truncate")]
    [DefaultValue(false)]
    public bool Truncate { get; set; }
}
