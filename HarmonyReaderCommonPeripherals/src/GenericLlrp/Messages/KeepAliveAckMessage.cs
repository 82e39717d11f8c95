using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

//17.1.3 KEEPALIVE_ACK
//Acknowledges KEEPALIVE message sent by Reader.

/// <summary>
///     <inheritdoc />
///     5.2.4. KEEPALIVE_ACK (Control Message)
///     No further information, just this message type
/// </summary>
public class KeepAliveAckMessage : LlrpMessage
{
    /// <summary>
    /// Sent back in answer to a reader KEEPALIVE; only the message type matters because there is no
    /// body.
    /// </summary>
    public override MessageTypeEnum MessageType => MessageTypeEnum.KeepaliveAck;
}
