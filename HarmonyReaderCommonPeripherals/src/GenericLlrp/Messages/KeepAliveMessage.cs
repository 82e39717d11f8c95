using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

// 17.1.2 KEEPALIVE
// Sent from Reader to determine whether client is still there.

/// <summary>
///     <inheritdoc />
///     5.2.3. KEEPALIVE (Control Message)
///     No further information, just this message type
/// </summary>
public class KeepAliveMessage : LlrpMessage
{
    public override MessageTypeEnum MessageType => MessageTypeEnum.Keepalive;

    /// <summary>
    /// Takes the same arguments as the other parsed messages, but messageValue is not read because
    /// a KEEPALIVE carries no parameters.
    /// </summary>
    public KeepAliveMessage(VersionEnum version, uint messageId, LlrpListBool messageValue) : base(version, messageId)
    {
    }
}
