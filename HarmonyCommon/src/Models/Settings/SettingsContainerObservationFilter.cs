namespace HarmonyCommon.Models.Settings;

/// <summary>
/// Section of the container (TunnelML) filter; it has no options of its own.
/// </summary>
public class SettingsContainerObservationFilter : SettingsBase
{
}
