/*
 * Selects a window of tag memory to read, given as a starting word offset and a number of 16-bit
 * words; SettingsRfid uses it for both TID and User memory.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace HarmonyCommon.Models.Settings;

public class SettingsRfidIncludeMemory : SettingsBase
{
    [DisplayName("Word pointer")]
    [Required]
    [Description("The pointer on where to start reading words (in words), starting at 0")]
    [Range(0, 65536)]
    [DefaultValue(0)]
    [Display(Order = 2)]
    public UInt16 WordPointer { get; set; }

    /// <summary>
    /// Display order 1 lists the count before the pointer. For example, a WordPointer of 2 and a
    /// WordCount of 6 cover words 2 to 7, which is 12 bytes.
    /// </summary>
    [DisplayName("Word count")]
    [Required]
    [Description("The number of words (two bytes) to read")]
    [Range(0, 65536)]
    [DefaultValue(6)]
    [Display(Order = 1)]
    public UInt16 WordCount { get; set; } = 4;
}
