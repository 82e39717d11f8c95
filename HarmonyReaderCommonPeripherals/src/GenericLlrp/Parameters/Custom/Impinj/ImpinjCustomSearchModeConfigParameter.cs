using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Extensions;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

/// <summary>
/// Represents An Impinj implementation defined parameter.
/// </summary>
public class ImpinjCustomSearchModeConfigParameter : ImpinjCustomParameter
{
    /// <summary>
    /// Gets the Impinj parameter subtype
    /// </summary>
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.ImpinjCustomSearchModeConfig;

    /// <summary>
    /// Gets or sets ImpinjCustomSelectParameter.
    /// </summary>
    /// <inheritdoc/>
    public ImpinjCustomSelectParameter ImpinjCustomSelectParameter { get; set; }

    /// <summary>
    /// Gets or sets ImpinjCustomMicrocycleParameter.
    /// </summary>
    /// <inheritdoc/>
    public ImpinjCustomMicrocycleParameter ImpinjCustomMicrocycleParameter { get; set; }

    /// <inheritdoc/>
    public ImpinjCustomSearchModeConfigParameter()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImpinjCustomSearchModeConfigParameter" /> class.
    /// </summary>
    /// <param name="parameterValue">Parameter value.</param>
    public ImpinjCustomSearchModeConfigParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        // Every nested parameter is cast to ImpinjCustomParameter, so a non-Impinj child would
        // throw here.
        var parameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor).Cast<ImpinjCustomParameter>().ToList();
        // Children are matched by subtype rather than position, so either may be missing and left
        // null.
        this.ImpinjCustomSelectParameter = (ImpinjCustomSelectParameter)parameters.FirstOrDefault(p => p?.ParameterSubtype == ImpinjCustomParameterSubtypeEnum.ImpinjCustomSelect);
        this.ImpinjCustomMicrocycleParameter = (ImpinjCustomMicrocycleParameter)parameters.FirstOrDefault(p => p?.ParameterSubtype == ImpinjCustomParameterSubtypeEnum.ImpinjCustomMicrocycle);
    }

    /// <inheritdoc/>
    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool rslt = new LlrpListBool();
        rslt.AddRange(base.GetParameterValue());
        // Encoding order is select, then microcycle, matching how search mode configs are built.
        rslt.AppendObject(this.ImpinjCustomSelectParameter);
        rslt.AppendObject(this.ImpinjCustomMicrocycleParameter);
        return rslt;
    }
}
