/*
 * Byte Impinj message subtypes 21 to 24, each request followed directly by its response.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjMessageSubTypeEnum : byte
{
    ImpinjEnableExtensions = 21,
    ImpinjEnableExtensionsResponse = 22,
    ImpinjSaveSettings = 23,
    ImpinjSaveSettingsResponse = 24
}
