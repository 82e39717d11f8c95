/*
 * Builds the request that hands one AccessSpec to the reader. The message type is fixed, and the
 * body holds only the serialized AccessSpec parameter.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AccessOperation;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

/// <summary>
///     Add an AccessSpec to the reader
/// </summary>
public class AddAccessSpecMessage : LlrpMessage
{
    public override MessageTypeEnum MessageType
    {
        get { return MessageTypeEnum.AddAccessspec; }
    }

    public AccessSpecParameter AccessSpec { get; set; }

    internal override LlrpListBool GetMessageValue()
    {
        var parameterValue = new LlrpListBool();
        // Nothing else is appended, so the body is exactly the encoded AccessSpec.
        parameterValue.AppendObject(AccessSpec);
        return parameterValue;
    }
}
