/*
 * Carries a Zebra antenna stop trigger and its numeric condition value, parsed from and written to
 * an LLRP bit list. MotoAntennaConfigParameter nests it, picking it out by type when parsing and
 * appending it when encoding.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

public class MotoAntennaStopConditionParameter : ZebraCustomParameter
{
    public override ZebraCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ZebraCustomParameterSubtypeEnum.MotoAntennaStopCondition;
    }
    
    public ZebraAntennaStopTriggerEnum AntennaStopTrigger { get; set; }
    
    public ushort AntennaStopConditionValue { get; set; }
    
    public MotoAntennaStopConditionParameter() { }

    /// <summary>
    /// Assumes that the Parameter subtype has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public MotoAntennaStopConditionParameter(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        // The trigger is read before the value, and GetParameterValue writes them in the same
        // order; the two must stay in step because Cursor advances sequentially.
        AntennaStopTrigger = parameterValue.ToObject<ZebraAntennaStopTriggerEnum>(ref Cursor);
        AntennaStopConditionValue = parameterValue.ToObject<ushort>(ref Cursor);
    }

    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AddRange(base.GetParameterValue());
        
        parameterValue.AppendObject(AntennaStopTrigger);
        parameterValue.AppendObject(AntennaStopConditionValue);

        return parameterValue;
    }
}
