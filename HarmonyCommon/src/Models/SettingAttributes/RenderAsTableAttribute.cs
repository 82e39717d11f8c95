/*
 * Parameterless marker attribute for any element; the Custom list in SettingsRoot carries it.
 */
using System;

namespace HarmonyCommon.Models.SettingAttributes;

[AttributeUsage(AttributeTargets.All)]
public class RenderAsTableAttribute : Attribute
{
    public RenderAsTableAttribute()
    {
    }
}
