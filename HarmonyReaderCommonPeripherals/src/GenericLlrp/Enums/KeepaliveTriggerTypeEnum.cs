/*
 * LLRP keepalive trigger types; Connect requests Periodic keepalives.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum KeepaliveTriggerTypeEnum : byte
{
    Null,
    Periodic
}
