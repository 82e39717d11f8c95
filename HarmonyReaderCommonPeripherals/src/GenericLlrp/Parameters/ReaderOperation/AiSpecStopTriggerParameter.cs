/*
 * Holds the AISpec stop condition: a trigger type and a 32-bit duration read as fixed fields, then
 * optional GPI and tag-observation sub-parameters found among the nested parameters.
 * GetParameterValue emits the same four items in the same order the constructor reads them.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation;

using System.Linq;

using Enums;

using DataTypes;


/// <summary>
/// 16.2.6.3 AISpecStopTrigger Parameter
/// </summary>
public class AiSpecStopTriggerParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.AiSpecStopTrigger;

    public AiSpecStopTriggerTypeEnum AiSpecStopTriggerType { get; set; }

    public uint DurationTrigger { get; set; }

    public GpiTriggerValueParameter? GpiTrigger { get; set; }

    public TagObservationTriggerParameter? TagObservationTrigger { get; set; }

    public AiSpecStopTriggerParameter()
    {

    }

    public AiSpecStopTriggerParameter(LlrpListBool parameterValue)
    {
        // The enum is read first and the uint second, so swapping them would misalign every later
        // read.
        this.AiSpecStopTriggerType = parameterValue.ToObject<AiSpecStopTriggerTypeEnum>(ref this.Cursor)!;
        this.DurationTrigger = parameterValue.ToObject<uint>(ref this.Cursor)!;

        // Nested parsing starts where the duration ended, and either sub-parameter that is absent
        // stays null through FirstOrDefault.
        var parameters = ParseLlrpParameters(parameterValue, ref this.Cursor);

        this.GpiTrigger = (GpiTriggerValueParameter?)parameters.FirstOrDefault(p => p is GpiTriggerValueParameter);
        this.TagObservationTrigger = (TagObservationTriggerParameter?)parameters.FirstOrDefault(p => p is TagObservationTriggerParameter);
    }

    internal override LlrpListBool GetParameterValue()
    {
        var ret = new LlrpListBool();

        ret.AppendObject(this.AiSpecStopTriggerType);
        ret.AppendObject(this.DurationTrigger);
        ret.AppendObject(this.GpiTrigger);
        ret.AppendObject(this.TagObservationTrigger);

        return ret;
    }
}
