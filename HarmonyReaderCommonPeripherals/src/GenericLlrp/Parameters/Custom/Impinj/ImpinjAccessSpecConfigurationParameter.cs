/*
 * Holds an Impinj access-spec configuration that nests two optional Impinj sub-parameters, and
 * converts it to and from an LLRP bit list. Parsing reads every nested parameter after the vendor
 * header and picks each one out by its subtype. Encoding writes the base header, then the two
 * sub-parameters, then the inherited custom parameter list, in that order.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjAccessSpecConfigurationParameter : ImpinjCustomParameter
{
    public override ImpinjCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ImpinjCustomParameterSubtypeEnum.AccessSpecConfiguration;
    }
    
    public ImpinjBlockWriteWordCountParameter BlockWriteWordCount { get; set; }
    
    public ImpinjOpSpecRetryCountParameter OpSpecRetryCount { get; set; }

    public ImpinjAccessSpecConfigurationParameter() 
    {
    }

    public ImpinjAccessSpecConfigurationParameter(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        // Cast throws InvalidCastException if any nested parameter is not an
        // ImpinjCustomParameter, so a parameter from another vendor here stops construction.
        var customParams = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor)
            .Cast<ImpinjCustomParameter>().ToList();

        // When a subtype appears twice, the first one wins; when it is absent, the property stays
        // null.
        BlockWriteWordCount = (ImpinjBlockWriteWordCountParameter?)customParams.FirstOrDefault(p => 
            p is { ParameterSubtype: ImpinjCustomParameterSubtypeEnum.BlockWriteWordCount });

        OpSpecRetryCount = (ImpinjOpSpecRetryCountParameter?)customParams.FirstOrDefault(p => 
            p is { ParameterSubtype: ImpinjCustomParameterSubtypeEnum.OpSpecRetryCount });
    }

    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AddRange(base.GetParameterValue());
        
        parameterValue.AppendObject(BlockWriteWordCount);
        parameterValue.AppendObject(OpSpecRetryCount);
        parameterValue.AppendObject(ImpinjCustomParameterList);

        return parameterValue;
    }
}
