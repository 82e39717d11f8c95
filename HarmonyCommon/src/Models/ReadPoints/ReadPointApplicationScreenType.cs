namespace HarmonyCommon.Models.ReadPoints;

/// <summary>
/// Selects which screen is shown in the app
/// </summary>
public enum ReadPointApplicationScreenType
{
    /// <summary>
    /// Regular web screen
    /// </summary>
    RegularWeb,
    
    /// <summary>
    /// Simple touch user interface screen
    /// </summary>
    TouchPoint,
}
