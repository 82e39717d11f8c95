/*
 * Decodes the result of a Zebra C1G2 authenticate operation: a result code, the op-spec id it
 * answers, and a variable-length response of 16-bit words preceded by their count.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

public class MotoC1G2AuthenticateOpSpecResultParameter : ZebraCustomParameter
{
    public override ZebraCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ZebraCustomParameterSubtypeEnum.MotoC1G2AuthenticateOpSpecResult;
    }
    
    public ZebraAuthenticateResultTypeEnum Result { get; set; }
    public ushort OpSpecId { get; set; }
    public List<ushort> Response { get; set; }

    /// <summary>
    /// Assumes that the Parameter subtype has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public MotoC1G2AuthenticateOpSpecResultParameter(LlrpListBool parameterValue)
        : base (parameterValue)
    {
        Result = parameterValue.ToObject<ZebraAuthenticateResultTypeEnum>(ref Cursor);
        OpSpecId = parameterValue.ToObject<ushort>(ref Cursor);
        
        // Number of ushort words that follow; for example, 3 means three more ToObject<ushort>
        // reads.
        var responseLength = parameterValue.ToObject<ushort>(ref Cursor);
        
        for (var i = 0; i < responseLength; i++)
        {
            // The list is created only when the first word is read, so a count of zero leaves
            // Response null rather than empty.
            Response ??= [];
            Response.Add(parameterValue.ToObject<ushort>(ref Cursor));
        }
    }
}
