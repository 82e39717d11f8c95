/*
 * Attribute that can be placed on any element and carries a longer explanation text, stored
 * exactly as passed to the constructor.
 */
using System;

namespace HarmonyCommon.Models.SettingAttributes;

[AttributeUsage(AttributeTargets.All)]
public class ExplanationAttribute : Attribute
{
    public ExplanationAttribute(string explanation)
    {
        Explanation = explanation;
    }
        
    public string Explanation { get; set; }
}
