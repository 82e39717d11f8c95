/*
 * Result codes of an LLRP C1G2 kill operation, mapped to access results.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum C1G2KillOpSpecResultEnum : byte
{
    Success,
    ZeroKillPasswordError,
    InsufficientPower,
    NonspecificTagError,
    NoResponseFromTag,
    NonspecificReaderError,
    IncorrectPasswordError
}
