namespace HarmonyReaderCommon;

/// <summary>
/// What the program knows about the hardware it runs on. App is set by the app's start before any
/// service is built; the reader details are set by the peripheral that connects.
/// </summary>
public static class HardwareInformation
{
    public static bool App { get; set; }

    public static bool IsFirstBoot { get; set; }

    /// <summary>
    /// Data folder, read only when App is false.
    /// </summary>
    public static string LocationPath { get; set; }

    public static string Brand { get; private set; }

    public static string Model { get; private set; }

    public static string Serial { get; private set; }

    public static string MacAddress { get; private set; }

    public static string? AdditionalInformation { get; private set; }

    public static void SetHardwareInformation(string brand, string model, string serial, string macAddress,
        string? additionalInformation = null)
    {
        Brand = brand;
        Model = model;
        Serial = serial;
        MacAddress = macAddress;
        AdditionalInformation = additionalInformation;
    }
}
