/*
 * Represents a GPI port's current state in both directions. The LlrpListBool constructor decodes
 * the port number, the config flag, seven reserved bits and the state enum, and GetParameterValue
 * writes the same fields in the same order. The parameterless constructor lets callers fill the
 * properties before encoding. Decode and encode must keep the same field order and reserved-bit
 * count, or a round trip misaligns every later field.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceConfiguration
{
    public class GpiPortCurrentStateParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.GpiPortCurrentState;

        public ushort GpiPortNum { get; set; }
        public bool GpiConfig { get; set; }
        public GpiStateEnum GpiState { get; set; }

        public GpiPortCurrentStateParameter() : base() { }
        public GpiPortCurrentStateParameter(LlrpListBool parameterValue)
        {
            GpiPortNum = parameterValue.ToObject<ushort>(ref Cursor);
            GpiConfig = parameterValue.ToObject<bool>(ref Cursor);
            // Reserved padding between the flag and the state, mirrored by AppendReservedBits(7)
            // in GetParameterValue.
            Cursor += 7;
            GpiState = parameterValue.ToObject<GpiStateEnum>(ref Cursor);
        }

        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool paramValueList = new LlrpListBool();
            paramValueList.AppendObject(GpiPortNum);
            paramValueList.AppendObject(GpiConfig);
            paramValueList.AppendReservedBits(7);
            paramValueList.AppendObject(GpiState);
            return paramValueList;
        }
    }
}
