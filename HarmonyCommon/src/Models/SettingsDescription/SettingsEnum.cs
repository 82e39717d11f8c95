/*
 * One enum choice in a settings description: key, name, group and description.
 */
namespace HarmonyCommon.Models.SettingsDescription;

public class SettingsEnum
{
    public string? Key { get; set; }
    public string? Name { get; set; }
    public string? Group { get; set; }
    public string? Description { get; set; }
}
