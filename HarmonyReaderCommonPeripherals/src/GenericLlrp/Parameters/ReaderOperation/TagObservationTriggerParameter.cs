/*
 * Describes a tag observation trigger: a trigger type, eight reserved bits, the tag count, the
 * attempt count, T and a 32-bit timeout. The LlrpListBool constructor and GetParameterValue handle
 * these fields in the same order with the same padding.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation
{
    public class TagObservationTriggerParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.TagObservationTrigger;

        public TriggerTypeEnum TriggerType { get; set; }
        public ushort NumberOfTags { get; set; }
        public ushort NumberOfAttempts { get; set; }
        public ushort T { get; set; }
        public uint Timeout { get; set; }

        public TagObservationTriggerParameter() { }
        public TagObservationTriggerParameter(LlrpListBool parameterValue)
        {
            TriggerType = parameterValue.ToObject<TriggerTypeEnum>(ref Cursor);
            // Skips eight reserved bits after TriggerType, mirrored by AppendReservedBits(8) in
            // GetParameterValue. If either side changed, NumberOfTags and every later field would
            // be read at the wrong offset.
            Cursor += 8;
            NumberOfTags = parameterValue.ToObject<ushort>(ref Cursor);
            NumberOfAttempts = parameterValue.ToObject<ushort>(ref Cursor);
            T = parameterValue.ToObject<ushort>(ref Cursor);
            Timeout = parameterValue.ToObject<uint>(ref Cursor);
        }

        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool paramValueList = new LlrpListBool();
            paramValueList.AppendObject(TriggerType);
            paramValueList.AppendReservedBits(8);
            paramValueList.AppendObject(NumberOfTags);
            paramValueList.AppendObject(NumberOfAttempts);
            paramValueList.AppendObject(T);
            paramValueList.AppendObject(Timeout);
            return paramValueList;
        }
    }
}
