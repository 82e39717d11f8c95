using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

// 11.1.9 GET_ROSPECS
// Reports the control and status of RO_Specs. Results in a GET_ROSPECS.Response.

/// <summary>
///     <inheritdoc />
/// </summary>
public class GetRoSpecsMessage : LlrpMessage
{
    /// <summary>
    /// Carries no payload; the reader answers with a GetRoSpecsResponseMessage.
    /// </summary>
    public override MessageTypeEnum MessageType => MessageTypeEnum.GetRospecs;
}
