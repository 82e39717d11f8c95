/*
 * Parameterless marker attribute that, unlike the other setting attributes here, can only be
 * placed on properties.
 */
using System;

namespace HarmonyCommon.Models.SettingAttributes;

[AttributeUsage(AttributeTargets.Property)]
public class UseAutoCompleteAttribute : Attribute
{
    public UseAutoCompleteAttribute()
    {
    }
}
