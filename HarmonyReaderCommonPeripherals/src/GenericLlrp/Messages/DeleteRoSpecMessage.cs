/*
 * Builds the request that removes one RoSpec from the reader. Its body carries nothing but the
 * RoSpecId, written as a uint, with no nested parameters.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

/// <summary>
///     Delete an RoSpec
/// </summary>
public class DeleteRoSpecMessage : LlrpMessage
{
    public override MessageTypeEnum MessageType
    {
        get { return MessageTypeEnum.DeleteRospec; }
    }

    /// <summary>
    /// Selects which RoSpec the reader should delete.
    /// </summary>
    public uint RoSpecId { get; set; }

    internal override LlrpListBool GetMessageValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AppendObject(RoSpecId);
        return parameterValue;
    }
}
