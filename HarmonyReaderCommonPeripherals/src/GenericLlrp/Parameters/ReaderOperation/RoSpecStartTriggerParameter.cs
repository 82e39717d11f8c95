/*
 * Holds the start trigger of an ROSpec: a trigger type enum plus optional periodic and GPI trigger
 * values, carried as nested parameters. Decoding reads the type, then parses the rest and keeps
 * the first nested parameter of each kind. Encoding writes the type, then the periodic value, then
 * the GPI value.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using System.Collections.Generic;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation
{
    public class RoSpecStartTriggerParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.RoSpecStartTrigger;

        public RoSpecStartTriggerTypeEnum RoSpecStartTriggerType { get; set; }
        public PeriodicTriggerValueParameter PeriodicTriggerValue { get; set; }
        public GpiTriggerValueParameter GpiTriggerValue { get; set; }

        public RoSpecStartTriggerParameter() : base() { }
        public RoSpecStartTriggerParameter(LlrpListBool parameterValue)
        {
            RoSpecStartTriggerType = parameterValue.ToObject<RoSpecStartTriggerTypeEnum>(ref Cursor);

            List<LlrpParameter> parameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor);
            // FirstOrDefault leaves either property null when that nested parameter is absent.
            // Which one is set depends only on the input and is not checked against
            // RoSpecStartTriggerType.
            PeriodicTriggerValue = (PeriodicTriggerValueParameter)parameters.FirstOrDefault(p => p is PeriodicTriggerValueParameter);
            GpiTriggerValue = (GpiTriggerValueParameter)parameters.FirstOrDefault(p => p is GpiTriggerValueParameter);
        }

        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool paramValueList = new LlrpListBool();

            paramValueList.AppendObject(RoSpecStartTriggerType);
            paramValueList.AppendObject(PeriodicTriggerValue);
            paramValueList.AppendObject(GpiTriggerValue);
            return paramValueList;
        }
    }
}
