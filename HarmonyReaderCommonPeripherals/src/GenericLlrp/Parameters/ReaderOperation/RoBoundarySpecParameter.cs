/*
 * Groups the start and stop triggers of an ROSpec. Decoding parses the whole value as nested
 * parameters and picks the first start trigger and the first stop trigger. Encoding writes start,
 * then stop.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using System.Collections.Generic;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation
{
    public class RoBoundarySpecParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.RoBoundarySpec;

        public RoSpecStartTriggerParameter RoSpecStartTrigger { get; set; }
        public RoSpecStopTriggerParameter RoSpecStopTrigger { get; set; }

        public RoBoundarySpecParameter() : base() { }
        public RoBoundarySpecParameter(LlrpListBool parameterValue)
        {
            List<LlrpParameter> parameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor);
            // First throws InvalidOperationException when either trigger is absent, so both are
            // required on decode. Any later triggers of the same type after the first are ignored.
            RoSpecStartTrigger = (RoSpecStartTriggerParameter)parameters.First(p => p is RoSpecStartTriggerParameter);
            RoSpecStopTrigger = (RoSpecStopTriggerParameter)parameters.First(p => p is RoSpecStopTriggerParameter);
        }

        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool paramValueList = new LlrpListBool();

            paramValueList.AppendObject(RoSpecStartTrigger);
            paramValueList.AppendObject(RoSpecStopTrigger);
            return paramValueList;
        }
    }
}
