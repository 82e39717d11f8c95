/*
 * Result codes of an LLRP C1G2 write operation, in wire order; Success is zero.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum C1G2WriteOpSpecResultEnum : byte
{
    Success,
    TagMemoryOverrunError,
    TagMemoryLockedError,
    InsufficientPower,
    NonspecificTagError,
    NoResponseFromTag,
    NonspecificReaderError,
    IncorrectPasswordError
}
