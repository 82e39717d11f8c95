/*
 * Settings section holding the minimum level of log events forwarded to the backend.
 */
using System.ComponentModel;

namespace HarmonyCommon.Models.Settings;

public class SettingsLogging : SettingsBase
{
    [DisplayName("Backend log level")]
    [Description("Minimum level of the log events sent to the backend")]
    public HarmonyLogLevel? BackendLogLevel { get; set; }
}
