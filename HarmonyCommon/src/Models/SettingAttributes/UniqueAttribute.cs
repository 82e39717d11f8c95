/*
 * Parameterless marker attribute for any element; SettingsRfidAntenna.AntennaId carries it.
 */
using System;

namespace HarmonyCommon.Models.SettingAttributes;

[AttributeUsage(AttributeTargets.All)]
public class UniqueAttribute : Attribute
{
    public UniqueAttribute()
    {
    }
}
