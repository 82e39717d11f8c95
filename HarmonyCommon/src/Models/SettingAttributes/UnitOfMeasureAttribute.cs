/*
 * Attribute that holds a free-text unit label for a setting, such as "seconds", "dBm" or "ms" in
 * the settings classes.
 */
using System;

namespace HarmonyCommon.Models.SettingAttributes;

[AttributeUsage(AttributeTargets.All)]
public class UnitOfMeasureAttribute : Attribute
{
    public UnitOfMeasureAttribute(string unitOfMeasure)
    {
        UnitOfMeasure = unitOfMeasure;
    }

    public string UnitOfMeasure { get; set; }
}
