/*
 * Impinj custom parameter carrying a single tag filter verification mode. The base constructor
 * gets the bool list first and the mode is read from where Cursor then stands; encoding likewise
 * puts the base output first.
 */
using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjTagFilterVerificationConfigurationParameter : ImpinjCustomParameter
{
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype
        => ImpinjCustomParameterSubtypeEnum.TagFilterVerificationConfiguration;
    public ImpinjTagFilterVerificationModeEnum TagFilterVerificationMode { get; set; }

    public ImpinjTagFilterVerificationConfigurationParameter() : base()
    {
    }
    public ImpinjTagFilterVerificationConfigurationParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        TagFilterVerificationMode = parameterValue.ToObject<ImpinjTagFilterVerificationModeEnum>(ref Cursor);
    }

    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool ret = new();
        ret.AddRange(base.GetParameterValue());
        // Appended after the base output, mirroring the constructor, which reads the mode only
        // after base(parameterValue) has run.
        ret.AppendObject(TagFilterVerificationMode);
        return ret;
    }
}
