/*
 * Holds the stop trigger of an ROSpec: a trigger type, a 32-bit duration value and an optional
 * nested GPI trigger. The LlrpListBool constructor reads them in that order and GetParameterValue
 * writes them back in the same order.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using System.Collections.Generic;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation
{
    public class RoSpecStopTriggerParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.RoSpecStopTrigger;

        public RoSpecStopTriggerTypeEnum RoSpecStopTriggerType { get; set; }
        public uint DurationTriggerValue { get; set; }
        public GpiTriggerValueParameter GpiTriggerValue { get; set; }

        public RoSpecStopTriggerParameter() { }
        public RoSpecStopTriggerParameter(LlrpListBool parameterValue)
        {
            RoSpecStopTriggerType = parameterValue.ToObject<RoSpecStopTriggerTypeEnum>(ref Cursor);
            // The duration is read and written whatever the trigger type, so its 32 bits always
            // come before any nested parameter.
            DurationTriggerValue = parameterValue.ToObject<uint>(ref Cursor);

            List<LlrpParameter> parameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor);
            // Null when no nested GPI trigger is present. Only the first one found is kept.
            GpiTriggerValue = (GpiTriggerValueParameter)parameters.FirstOrDefault(p => p is GpiTriggerValueParameter);
        }

        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool paramValueList = new LlrpListBool();

            paramValueList.AppendObject(RoSpecStopTriggerType);
            paramValueList.AppendObject(DurationTriggerValue);
            paramValueList.AppendObject(GpiTriggerValue);

            return paramValueList;
        }
    }
}
