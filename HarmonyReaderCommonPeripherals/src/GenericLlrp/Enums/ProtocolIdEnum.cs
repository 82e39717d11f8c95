/*
 * Byte air protocol ids: 0 is unspecified and 1 is EpcGlobalClass1Gen2.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum ProtocolIdEnum : byte
{
    UnspecifiedAirProtocol,
    EpcGlobalClass1Gen2
}
