/*
 * Impinj custom parameter carrying one ushort transmit power. The value is read after the base
 * constructor has handled the bool list; encoding writes the base output, then the power, then the
 * inherited ImpinjCustomParameterList.
 */
using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjTransmitPowerParameter : ImpinjCustomParameter
{
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype
        => ImpinjCustomParameterSubtypeEnum.TransmitPower;
    public ushort TransmitPower { get; set; }

    public ImpinjTransmitPowerParameter() : base()
    {
    }
    public ImpinjTransmitPowerParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        TransmitPower = parameterValue.ToObject<ushort>(ref Cursor);
    }

    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool ret = new();
        ret.AddRange(base.GetParameterValue());
        ret.AppendObject(TransmitPower);
        // The list is appended after the power value, so it ends the encoded parameter.
        ret.AppendObject(ImpinjCustomParameterList);
        return ret;
    }
}
