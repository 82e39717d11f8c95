/*
 * Carries a single ushort receiver sensitivity as the whole parameter value: the bool-list
 * constructor reads it at Cursor, and GetParameterValue appends it as the only field.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration;

public class RfReceiverParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType
        => ParameterTypeEnum.RfReceiver;

    public ushort ReceiverSensitivity { get; set; }

    public RfReceiverParameter() : base()
    {
    }
    public RfReceiverParameter(LlrpListBool parameterValue) : base()
    {
        ReceiverSensitivity = parameterValue.ToObject<ushort>(ref Cursor);
    }

    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool ret = new();
        ret.AppendObject(ReceiverSensitivity);
        return ret;
    }
}
