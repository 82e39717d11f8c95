/*
 * LLRP AccessSpec stop trigger types; RfidAccess uses OperationCount.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum AccessSpecStopTriggerTypeEnum : byte
{
    Null,
    OperationCount
}
