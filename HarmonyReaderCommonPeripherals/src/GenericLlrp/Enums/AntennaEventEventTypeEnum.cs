/*
 * LLRP antenna event types: zero means disconnected, one connected.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum AntennaEventEventTypeEnum : byte
{
    AntennaDisconnected,
    AntennaConnected
}
