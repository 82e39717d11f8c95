/*
 * Attribute that can be placed on any element and tags it with a SettingsLevel, which is taken
 * from the constructor and exposed through Level.
 */
using System;

namespace HarmonyCommon.Models.SettingAttributes;

[AttributeUsage(AttributeTargets.All)]
public class LevelAttribute : Attribute
{
    public LevelAttribute(SettingsLevel level)
    {
        Level = level;
    }
        
    public SettingsLevel Level { get; set; }
}
