using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Extensions;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

/// <summary>
/// Represents An Impinj implementation defined parameter.
/// </summary>
public class ImpinjCustomSearchActionParameter : ImpinjCustomParameter
{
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
    public ImpinjCustomSearchActionParameter()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImpinjCustomSearchActionParameter" /> class.
    /// </summary>
    /// <param name="parameterValue">Parameter value.</param>
    public ImpinjCustomSearchActionParameter(LlrpListBool parameterValue)
    {
    }

    /// <inheritdoc/>
    internal override LlrpListBool GetParameterValue()
    {
        // The nested select parameter must precede the microcycle parameter.
        LlrpListBool rslt = new LlrpListBool();
        rslt.AddRange(base.GetParameterValue());
        rslt.AppendObject(this.ImpinjCustomSelectParameter);
        rslt.AppendObject(this.ImpinjCustomMicrocycleParameter);
        return rslt;
    }
}
