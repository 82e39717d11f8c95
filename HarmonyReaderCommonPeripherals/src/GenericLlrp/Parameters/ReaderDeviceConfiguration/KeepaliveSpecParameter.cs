/*
 * Holds the keepalive trigger type and its period. The LlrpListBool constructor decodes them in
 * that order and GetParameterValue writes them in the same order. The parameterless constructor is
 * for building one to send.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceConfiguration
{
    public class KeepaliveSpecParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.KeepaliveSpec;

        public KeepaliveTriggerTypeEnum KeepaliveTriggerType { get; set; }
        public int PeriodicTriggerValue { get; set; }

        public KeepaliveSpecParameter() { }
        public KeepaliveSpecParameter(LlrpListBool parameterValue)
        {
            KeepaliveTriggerType = parameterValue.ToObject<KeepaliveTriggerTypeEnum>(ref Cursor);
            // Decoded as int to match the property type that GetParameterValue passes to
            // AppendObject, so the two sides must stay in step.
            PeriodicTriggerValue = parameterValue.ToObject<int>(ref Cursor);
        }

        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool paramValueList = new LlrpListBool();
            paramValueList.AppendObject(KeepaliveTriggerType);
            paramValueList.AppendObject(PeriodicTriggerValue);
            return paramValueList;
        }
    }
}
