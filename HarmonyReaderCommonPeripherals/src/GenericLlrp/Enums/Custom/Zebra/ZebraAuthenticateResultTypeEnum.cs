/*
 * Byte result codes for a Zebra authenticate operation; Success is 0 and the rest count up to 13.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

public enum ZebraAuthenticateResultTypeEnum : byte
{
    Success = 0,
    /// <summary>
    /// From 2 on, the order differs from ImpinjAuthenticateResultTypeEnum. For example,
    /// NonSpecificTagError is 2 here and 3 there, so a numeric cast between the two enums changes
    /// the meaning.
    /// </summary>
    InsufficientPower,
    NonSpecificTagError,
    NoResponseFromTag,
    NonSpecificReaderError,
    /// <summary>
    /// Values 5 to 13 are the InProcess variants, split by success or error code, stored or sent,
    /// and with or without length.
    /// </summary>
    InProcessStillWorking,
    InProcessSuccessfulStoredResponseWithoutLength,
    InProcessSuccessfulStoredResponseWithLength,
    InProcessSuccessfulSendResponseWithoutLength,
    InProcessSuccessfulSendResponseWithLength,
    InProcessErrorCodeStoredResponseWithoutLength,
    InProcessErrorCodeStoredResponseWithLength,
    InProcessErrorCodeSendResponseWithoutLength,
    InProcessErrorCodeSendResponseWithLength
}
