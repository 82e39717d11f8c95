namespace HarmonyCommon.Models.Settings;

/// <summary>
/// Common base of every section of the settings tree.
/// </summary>
public class SettingsBase
{
}
