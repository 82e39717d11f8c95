/*
 * Encodes and decodes the condition that ends an AccessSpec: a trigger type followed by an
 * operation count. The constructor reads both fields with the shared Cursor in the same order
 * GetParameterValue writes them.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AccessOperation;

public class AccessSpecStopTriggerParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.AccessSpecStopTrigger;
    
    public AccessSpecStopTriggerTypeEnum AccessSpecStopTriggerType { get; set; }

    public ushort OperationCountValue { get; set; }

    public AccessSpecStopTriggerParameter()
    {
    }

    public AccessSpecStopTriggerParameter(LlrpListBool parameterValue)
    {
        AccessSpecStopTriggerType = parameterValue.ToObject<AccessSpecStopTriggerTypeEnum>(ref Cursor);
        // The count is always read and written, whatever the trigger type.
        OperationCountValue = parameterValue.ToObject<ushort>(ref Cursor);
    }

    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AppendObject(AccessSpecStopTriggerType);
        parameterValue.AppendObject(OperationCountValue);
        return parameterValue;
    }
}
