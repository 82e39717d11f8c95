using Android.OS;

namespace HarmonyApp.Platforms.Android;

/// <summary>
/// The device the app runs on, as Android's Build reports it.
/// </summary>
public static class DeviceInformation
{
    public static string Brand => Build.Brand ?? string.Empty;

    public static string Model => Build.Model ?? string.Empty;

    public static ZebraModel ZebraModel => Model.StartsWith("TC20") ? ZebraModel.Tc20
        : Model.StartsWith("MC33") ? ZebraModel.Mc33
        : ZebraModel.Other;
}
