/*
 * Impinj custom parameter carrying one ushort sub-regulatory region. The base constructor gets the
 * same bool list before the value is read at Cursor, and encoding puts base.GetParameterValue() in
 * front of the value.
 */
using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjSubRegulatoryRegionParameter : ImpinjCustomParameter
{
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype
        => ImpinjCustomParameterSubtypeEnum.SubRegulatoryRegion;
    public ushort SubRegulatoryRegion { get; set; }

    public ImpinjSubRegulatoryRegionParameter() : base()
    {
    }
    public ImpinjSubRegulatoryRegionParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        SubRegulatoryRegion = parameterValue.ToObject<ushort>(ref Cursor);
    }

    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool ret = new();
        // The base output must come first so the layout matches the order in which the constructor
        // decodes it.
        ret.AddRange(base.GetParameterValue());
        ret.AppendObject(SubRegulatoryRegion);
        return ret;
    }
}
