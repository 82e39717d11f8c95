/*
 * Parameterless marker attribute for any element; its presence is the only information it carries.
 */
using System;

namespace HarmonyCommon.Models.SettingAttributes;

[AttributeUsage(AttributeTargets.All)]
public class SecretAttribute : Attribute
{
    public SecretAttribute()
    {
    }
}
