using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

/// <summary>
///     Add a RoSpec to the reader
/// </summary>
public class AddRoSpecMessage : LlrpMessage
{
    public override MessageTypeEnum MessageType
    {
        get { return MessageTypeEnum.AddRospec; }
    }

    /// <summary>
    ///     The Ro Reader Operation Spec to add
    /// </summary>
    public RoSpecParameter RoSpec { get; set; }

    /// <summary>
    /// The body holds only the encoded RoSpec parameter.
    /// </summary>
    internal override LlrpListBool GetMessageValue()
    {
        // Create parameter value
        var parameterValue = new LlrpListBool();
        parameterValue.AppendObject(RoSpec);
        return parameterValue;
    }
}
