using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
// ReSharper disable All

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

/// <summary>
/// Holds the inventoried-state target used by a custom search mode.
/// </summary>
public class ImpinjCustomMicrocycleParameter: ImpinjCustomParameter
{
    /// <inheritdoc/>
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.ImpinjCustomMicrocycle;

    /// <summary>
    /// Gets or sets the inventoried State as defined in Table 10-14 Inventoried State vs. Impinj select mode
    /// </summary>
    public ImpinjMicrocycleInventoriedStateEnum QueryTarget { get; set; }
        
    /// <inheritdoc/>
    public ImpinjCustomMicrocycleParameter()
    {
    }
        
    /// <summary>
    /// Initializes a new instance of the <see cref="ImpinjCustomMicrocycleParameter" /> class.
    /// </summary>
    /// <param name="parameterValue">Parameter value.</param>
    public ImpinjCustomMicrocycleParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        // This is the only field after the subtype header.
        QueryTarget = parameterValue.ToObject<ImpinjMicrocycleInventoriedStateEnum>(ref Cursor);
    }

    /// <inheritdoc/>
    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool rslt = new LlrpListBool();
        
        rslt.AddRange(base.GetParameterValue());
        rslt.AppendObject(QueryTarget);

        return rslt;
    }
}
