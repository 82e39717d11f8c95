using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

/// <summary>
/// Custom select settings: a target and action, followed by optional nested mask, RF mode and
/// transmit power parameters.
/// </summary>
public class ImpinjCustomSelectParameter: ImpinjCustomParameter
{
    /// <inheritdoc/>
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.ImpinjCustomSelect;

    /// <summary>
    /// Gets or sets target
    /// </summary>
    public ImpinjSelectTargetEnum Target { get; set; }

    /// <summary>
    /// Gets or sets action
    /// </summary>
    public ImpinjSelectActionEnum Action { get; set; }

    /// <summary>
    /// Gets or sets the tag inventory mask
    /// </summary>
    public C1G2TagInventoryMaskParameter C1G2TagInventoryMaskParameter { get; set; }

    /// <summary>
    /// Gets or sets ImpinjSelectRfModeParameter
    /// </summary>
    public ImpinjSelectRfModeParameter ImpinjSelectRfModeParameter { get; set; }

    /// <summary>
    /// Gets or sets ImpinjSelectTransmitPowerParameter
    /// </summary>
    public ImpinjSelectTransmitPowerParameter ImpinjSelectTransmitPowerParameter { get; set; }

    /// <inheritdoc/>
    public ImpinjCustomSelectParameter()
    {
    }
        
    /// <summary>
    /// Initializes a new instance of the <see cref="ImpinjCustomSelectParameter" /> class.
    /// </summary>
    /// <param name="parameterValue">Parameter value.</param>
    public ImpinjCustomSelectParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        Target = parameterValue.ToObject<ImpinjSelectTargetEnum>(ref Cursor);
        Action = parameterValue.ToObject<ImpinjSelectActionEnum>(ref Cursor);
        var parameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor);
        // The Impinj custom parameters taken from the parsed nested parameters.
        var impinjParameters = parameters?.Where(p => p is ImpinjCustomParameter).Cast<ImpinjCustomParameter>().ToList() ?? new List<ImpinjCustomParameter>();
        // Any of the three nested parameters is null when absent.
        this.C1G2TagInventoryMaskParameter = (C1G2TagInventoryMaskParameter)(parameters?.FirstOrDefault(p => p is C1G2TagInventoryMaskParameter));
        this.ImpinjSelectRfModeParameter = (ImpinjSelectRfModeParameter)(impinjParameters.FirstOrDefault(p => p is ImpinjSelectRfModeParameter));
        this.ImpinjSelectTransmitPowerParameter = (ImpinjSelectTransmitPowerParameter)(impinjParameters.FirstOrDefault(p => p?.ParameterSubtype == ImpinjCustomParameterSubtypeEnum.ImpinjSelectTransmitPower));
    }

    /// <inheritdoc/>
    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool rslt = new LlrpListBool();
        
        rslt.AddRange(base.GetParameterValue());
        rslt.AppendObject(Target);
        rslt.AppendObject(Action);
        // Nested parameters are written in the same order the decoder expects: mask, then RF mode,
        // then power.
        rslt.AppendObject(C1G2TagInventoryMaskParameter);
        rslt.AppendObject(this.ImpinjSelectRfModeParameter);
        rslt.AppendObject(this.ImpinjSelectTransmitPowerParameter);

        return rslt;
    }
}
