/*
 * Byte capability request selectors 0 to 4, with All at 0.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum RequestedDataCapabilitiesEnum : byte
{
    All,
    GeneralDeviceCapabilities,
    LlrpCapabilities,
    RegulatoryCapabilities,
    AirProtocolLlrpCapabilities
}
