/*
 * Setting value kinds, valued 0 (Object) to 7 (Enum) in order.
 */
namespace HarmonyCommon.Models.SettingsDescription;

public enum SettingsEntityType
{
    Object = 0,
    Array,
    String,
    DateTime,
    Int,
    Number,
    Boolean,
    Enum,
}
