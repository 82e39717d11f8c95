/*
 * Builds the request that removes one AccessSpec from the reader. The body is only the
 * AccessSpecId, written as a uint, with no nested parameters and no custom extensions.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

/// <summary>
///     Delete an AccessSpec
/// </summary>
public class DeleteAccessSpecMessage : LlrpMessage
{
    public override MessageTypeEnum MessageType
    {
        get { return MessageTypeEnum.DeleteAccessspec; }
    }

    /// <summary>
    /// Selects which AccessSpec the reader should delete.
    /// </summary>
    public uint AccessSpecId { get; set; }

    internal override LlrpListBool GetMessageValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AppendObject(AccessSpecId);
        return parameterValue;
    }
}
