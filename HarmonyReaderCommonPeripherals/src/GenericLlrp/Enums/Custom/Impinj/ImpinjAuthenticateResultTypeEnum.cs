/*
 * Byte-sized result codes for an Impinj authenticate operation, numbered 0 to 5 in declaration
 * order.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjAuthenticateResultTypeEnum : byte
{
    Success,
    InsufficientPower,
    NotSupportedError,
    NonSpecificTagError,
    NonSpecificReaderError,
    NoResponseFromTag
}
