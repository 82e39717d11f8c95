/*
 * Builds the encoded value for a periodic trigger: Offset, then Period, then the nested UTC
 * timestamp parameter, in that order. Only encoding is present and there is no LlrpListBool
 * constructor, so callers set the properties before calling GetParameterValue.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.General;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation
{
    public class PeriodicTriggerValueParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.PeriodicTriggerValue;

        public uint Offset { get; set; }
        public uint Period { get; set; }
        public UtcTimestampParameter UtcTimestampParameter { get; set; }

        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool paramValueList = new LlrpListBool();
            paramValueList.AppendObject(Offset);
            paramValueList.AppendObject(Period);
            paramValueList.AppendObject(UtcTimestampParameter);
            return paramValueList;
        }
    }
}
