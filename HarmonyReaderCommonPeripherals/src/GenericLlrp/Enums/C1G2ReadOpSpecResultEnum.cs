namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum C1G2ReadOpSpecResultEnum : byte
{
    /// <summary>
    /// Values 4 to 6 were added in LLRP 1.1.
    /// </summary>
    Success,
    NonspecificTagError,
    NoResponseFromTag,
    NonspecificReaderError,
    MemoryOverrunError,
    MemoryLockedError,
    IncorrectPasswordError
}
