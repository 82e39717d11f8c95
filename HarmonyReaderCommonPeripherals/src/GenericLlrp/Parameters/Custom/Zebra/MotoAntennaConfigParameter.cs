using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

/// <summary>
/// Container that packs the stop-condition, physical-port and query sub-parameters inside one
/// custom parameter.
/// </summary>
public class MotoAntennaConfigParameter : ZebraCustomParameter
{
    public override ZebraCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ZebraCustomParameterSubtypeEnum.MotoAntennaConfig;
    }
    
    public MotoAntennaStopConditionParameter MotoAntennaStopCondition { get; set; }
    
    public MotoAntennaPhysicalPortConfigParameter MotoAntennaPhysicalPortConfig { get; set; }
    
    /// This field is optional (?) but many readers will only populate this field
    /// if it's present on the Add/Modify ROSpec params.
    public MotoAntennaQueryConfigParameter MotoAntennaQueryConfig { get; set; }

    public MotoAntennaConfigParameter()
    {
    }

    /// <summary>
    /// Assumes that the Parameter subtype has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public MotoAntennaConfigParameter(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        // Sub-parameters are parsed generically, so their order inside the container does not
        // matter when reading.
        var zebraSubParams = ParseLlrpParameters(parameterValue, ref Cursor);

        // Any sub-parameter absent from the payload leaves its property null; a repeated type
        // keeps only the first occurrence.
        MotoAntennaStopCondition = (MotoAntennaStopConditionParameter)zebraSubParams
            .FirstOrDefault(p => p is MotoAntennaStopConditionParameter);

        MotoAntennaPhysicalPortConfig = (MotoAntennaPhysicalPortConfigParameter)zebraSubParams
            .FirstOrDefault(p => p is MotoAntennaPhysicalPortConfigParameter);

        MotoAntennaQueryConfig = (MotoAntennaQueryConfigParameter)zebraSubParams
            .FirstOrDefault(p => p is MotoAntennaQueryConfigParameter);
    }

    /// Unlike in parsing, we can't treat these parameters as standalone,
    /// it's specified that these parameters are packed within this custom parameter.
    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        // Base fields (vendor and subtype) must come first so the nested parameters follow the
        // header on the wire.
        parameterValue.AddRange(base.GetParameterValue());
        
        // Serialization order is fixed here: stop condition, physical port config, then query
        // config.
        parameterValue.AppendObject(MotoAntennaStopCondition);
        parameterValue.AppendObject(MotoAntennaPhysicalPortConfig);
        parameterValue.AppendObject(MotoAntennaQueryConfig);

        return parameterValue;
    }
}
