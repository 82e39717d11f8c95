namespace HarmonyCommon.Models.Settings;

/// <summary>
/// Present (not null) means the reserved memory is read; it has no options of its own.
/// </summary>
public class SettingsIncludeReservedMemory : SettingsBase
{
}
