/*
 * Builds the request that disables one AccessSpec on the reader. The body is only the
 * AccessSpecId, written as a uint. No spec parameter is sent, only the id.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AccessOperation;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

/// <summary>
///     Disable an AccessSpecMessage
/// </summary>
public class DisableAccessSpecMessage : LlrpMessage
{
    public override MessageTypeEnum MessageType
    {
        get { return MessageTypeEnum.DisableAccessspec; }
    }

    /// <summary>
    /// Selects which AccessSpec the reader should disable.
    /// </summary>
    public uint AccessSpecId { get; set; }

    internal override LlrpListBool GetMessageValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AppendObject(AccessSpecId);
        return parameterValue;
    }
}
