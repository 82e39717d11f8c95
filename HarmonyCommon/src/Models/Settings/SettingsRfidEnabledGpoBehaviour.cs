/*
 * Subclass of SettingsGpio that adds no members, giving enabled-GPO behaviour its own type while
 * keeping the inherited settings.
 */
namespace HarmonyCommon.Models.Settings;

public class SettingsRfidEnabledGpoBehaviour : SettingsGpio
{
}
