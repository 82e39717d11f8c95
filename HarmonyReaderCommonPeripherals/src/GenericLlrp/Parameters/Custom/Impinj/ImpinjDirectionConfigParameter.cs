using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

/// <summary>
/// Represents Impinj Direction Configuration.
/// </summary>
public class ImpinjDirectionConfigParameter : ImpinjCustomParameter
{
    /// <inheritdoc/>
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype => ImpinjCustomParameterSubtypeEnum.DirectionConfig;
    
    /// <summary>
    /// Gets or sets Tag age interval.
    /// </summary>
    public ushort TagAgeIntervalSeconds { get; set; }
    
    /// <summary>
    /// Gets or sets Update interval.
    /// </summary>
    public ushort UpdateIntervalSeconds { get; set; }

    /// <summary>
    /// Gets or sets Direction field of view
    /// </summary>
    public ImpinjDirectionFieldOfViewEnum FieldOfView { get; set; }

    /// <summary>
    /// Gets or sets Direction user tag population limit
    /// </summary>
    public ImpinjDirectionUserTagPopulationLimitParameter DirectionUserTagPopulationLimit { get; set; }

    /// <inheritdoc/>
    public ImpinjDirectionConfigParameter()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImpinjDirectionConfigParameter" /> class.
    /// </summary>
    /// <param name="parameterValue">Parameter value.</param>
    public ImpinjDirectionConfigParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        // The two intervals are ushort seconds, so each is capped at 65535.
        TagAgeIntervalSeconds = parameterValue.ToObject<ushort>(ref Cursor);
        UpdateIntervalSeconds = parameterValue.ToObject<ushort>(ref Cursor);
        FieldOfView = parameterValue.ToObject<ImpinjDirectionFieldOfViewEnum>(ref Cursor);
        // Only the first tag population limit child is used. It stays null if none is sent.
        var parameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor);
        DirectionUserTagPopulationLimit = (ImpinjDirectionUserTagPopulationLimitParameter)parameters.FirstOrDefault(p => p is ImpinjDirectionUserTagPopulationLimitParameter);
    }
    
    /// <inheritdoc/>
    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool rslt = new LlrpListBool();
        rslt.AddRange(base.GetParameterValue());
        rslt.AppendObject(TagAgeIntervalSeconds);
        rslt.AppendObject(UpdateIntervalSeconds);
        rslt.AppendObject(FieldOfView);
        rslt.AppendObject(DirectionUserTagPopulationLimit);
        // Nested custom parameters are written after the typed fields.
        rslt.AppendObject(ImpinjCustomParameterList);
        return rslt;
    }
}
