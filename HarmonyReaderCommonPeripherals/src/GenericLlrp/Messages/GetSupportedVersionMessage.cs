using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

// 11.1.2 GET_SUPPORTED_VERSION
//reports the version(s) of the LLRP supported by the Reader and active version. Results in a GET_SUPPORTED_VERSION_RESPONSE

/// <summary>
///     <inheritdoc />
///     7.2.1. GET_SUPPORTED_VERSION
///     Payload: empty
/// </summary>
public class GetSupportedVersionMessage : LlrpMessage
{
    /// <summary>
    /// Carries no payload; the reply lists the protocol versions the reader supports and the one
    /// currently active.
    /// </summary>
    public override MessageTypeEnum MessageType => MessageTypeEnum.GetSupportedVersion;
}
