/*
 * Describes a GPI trigger: port number, event flag, seven reserved bits and a 32-bit timeout. The
 * LlrpListBool constructor and GetParameterValue walk those fields in the same order, so decoded
 * values re-encode to the same layout.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation
{
    public class GpiTriggerValueParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.GpiTriggerValue;

        public ushort GpiPortNum { get; set; }
        public bool GpiEvent { get; set; }
        public uint Timeout { get; set; }

        public GpiTriggerValueParameter() { }

        public GpiTriggerValueParameter(LlrpListBool parameterValue)
        {
            GpiPortNum = parameterValue.ToObject<ushort>(ref Cursor);
            // The flag is read with an explicit length of 1. The seven-bit skip after it matches
            // AppendReservedBits(7) in GetParameterValue, and Timeout starts right after.
            GpiEvent = parameterValue.ToObject<bool>(ref Cursor, 1);
            Cursor += 7;
            Timeout = parameterValue.ToObject<uint>(ref Cursor);
        }

        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool paramValueList = new LlrpListBool();
            paramValueList.AppendObject(GpiPortNum);
            paramValueList.AppendObject(GpiEvent);
            paramValueList.AppendReservedBits(7);
            paramValueList.AppendObject(Timeout);
            return paramValueList;
        }
    }
}
