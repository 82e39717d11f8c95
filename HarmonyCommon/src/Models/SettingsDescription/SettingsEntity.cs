/*
 * Describes one setting as a tree node. Properties holds child nodes for object settings,
 * ArrayType describes the elements of an array, and Values lists the enum choices. MinValue and
 * MaxValue are integer bounds, and DefaultValue is dynamic so it can hold a value of any type.
 */
using System.Dynamic;
using HarmonyCommon.Models.SettingAttributes;

namespace HarmonyCommon.Models.SettingsDescription;

public class SettingsEntity
{
    public string? Name { get; set; }
    public string? DisplayName { get; set; }
    public bool? Required { get; set; }
    public bool? UseAutoComplete { get; set; }
    public string? Description { get; set; }
    public string? Explanation { get; set; }
    public SettingsEntityType? Type { get; set; }
    public dynamic? DefaultValue { get; set; }
    public int Order { get; set; }
    public bool? Unique { get; set; }
    public bool? Secret { get; set; }
    public bool? Obsolete { get; set; }
    
    public List<SettingsEntity>? Properties { get; set; }
    public int? MinValue { get; set; }
    public int? MaxValue { get; set; }
    public string? UnitOfMeasure { get; set; }

    public List<SettingsEnum>? Values { get; set; }

    public SettingsEntity? ArrayType { get; set; }

    public bool? RenderAsTable { get; set; }
}
