/*
 * Carries hop table id, channel index and transmit power as three consecutive ushorts. The
 * constructor reads them at the shared Cursor in the same order that GetParameterValue appends
 * them.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration;

public class RfTransmitterParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType
        => ParameterTypeEnum.RfTransmitter;

    public ushort HopTableId { get; set; }
    public ushort ChannelIndex { get; set; }
    public ushort TransmitPower { get; set; }

    public RfTransmitterParameter() : base()
    {
    }
    public RfTransmitterParameter(LlrpListBool parameterValue) : base()
    {
        // The reads must stay in this order; swapping two would assign each value to the wrong
        // property without any error.
        HopTableId = parameterValue.ToObject<ushort>(ref Cursor);
        ChannelIndex = parameterValue.ToObject<ushort>(ref Cursor);
        TransmitPower = parameterValue.ToObject<ushort>(ref Cursor);
    }

    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool ret = new();
        ret.AppendObject(HopTableId);
        ret.AppendObject(ChannelIndex);
        ret.AppendObject(TransmitPower);
        return ret;
    }
}
