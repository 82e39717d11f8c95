using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
// ReSharper disable All

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

/// <summary>
/// Direction-detection RF settings: the RF mode, a transmit power and optional C1G2 filters.
/// </summary>
public class ImpinjC1G2DirectionConfigParameter: ImpinjCustomParameter
{
    /// <inheritdoc/>
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.C1G2DirectionConfig;

    /// <summary>
    /// Gets or sets the Impinj-specific data rate mode index that the reader will
    /// use when inventorying tags. The accepted values range from 0 to 3, inclusive.
    /// </summary>
    public byte RfMode { get; set; }

    /// <summary>
    /// Gets or sets the transmit power parameter.
    /// </summary>
    public ImpinjTransmitPowerParameter TransmitPower { get; set; }
    /// <summary>
    /// Gets or sets the list of C1G2 filter parameters.
    /// </summary>
    public List<C1G2FilterParameter>? C1G2Filter { get; set; }

    /// <inheritdoc/>
    public ImpinjC1G2DirectionConfigParameter()
    {
    }
        
    /// <summary>
    /// Initializes a new instance of the <see cref="ImpinjC1G2DirectionConfigParameter" /> class.
    /// </summary>
    /// <param name="parameterValue">Parameter value.</param>
    public ImpinjC1G2DirectionConfigParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        RfMode = parameterValue.ToObject<byte>(ref Cursor);
        // Everything after RfMode is parsed as a run of nested parameters, so their order on the
        // wire is not fixed.
        var parameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor);
        // This is null if the reader sent no transmit power parameter.
        TransmitPower = (ImpinjTransmitPowerParameter)parameters.FirstOrDefault(p => p is ImpinjTransmitPowerParameter);
        // This is an empty list, never null, when no filters are present.
        C1G2Filter = parameters.Where(p => p is C1G2FilterParameter).Cast<C1G2FilterParameter>().ToList();
    }

    /// <inheritdoc/>
    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool rslt = new LlrpListBool();
        
        rslt.AddRange(base.GetParameterValue());
        rslt.AppendObject(RfMode);
        rslt.AppendObject(TransmitPower);
        rslt.AppendObject(C1G2Filter);
        // Nested custom parameters go last, after the typed children.
        rslt.AppendObject(ImpinjCustomParameterList);
        
        return rslt;
    }
}
