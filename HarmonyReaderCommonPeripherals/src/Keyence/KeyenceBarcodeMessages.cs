/*
 * Fixed text tokens for a barcode reader: the enable and disable commands, the settings read,
 * write, mode, save and default commands, the setting codes, and the two reply tokens.
 */
namespace HarmonyReaderCommon.Peripherals.Keyence;

public static class KeyenceBarcodeMessages
{
    public const string EnableBarcodeReader = @"LON";
    public const string DisableBarcodeReader = @"LOFF";

    public const string ReadSettings = @"RP";
    public const string WriteSettings = @"WP";

    public const string EnableSetting = @"1";

    public const string OpenSettingsMode = @"SSET";
    public const string SaveSettings = @"SAVE";
    public const string CloseSettingsMode = @"SEND";
    public const string DefaultSettings = @"DFLT";

    /// <summary>
    /// Setting codes are held as strings because "E0" is not a decimal number.
    /// </summary>
    public const string BarcodeTypeSetting = @"17";

    public const string SupplementaryInformationSetting = @"E0";

    public const string OkResponse = @"OK";
    public const string ErrorResponse = @"ERR";
}
