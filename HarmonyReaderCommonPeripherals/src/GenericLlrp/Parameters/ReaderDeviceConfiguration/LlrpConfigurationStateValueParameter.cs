/*
 * Wraps one 32-bit configuration state value. The LlrpListBool constructor reads it and
 * GetParameterValue writes it back unchanged, and the parameterless constructor lets a caller set
 * it before encoding. No reserved bits or nested parameters are involved, so the encoded body is
 * only that uint.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceConfiguration
{
    public class LlrpConfigurationStateValueParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.LlrpConfigurationStateValue;

        public uint LlrpConfigurationStateValue { get; set; }

        public LlrpConfigurationStateValueParameter() { }
        public LlrpConfigurationStateValueParameter(LlrpListBool parameterValue)
        {
            LlrpConfigurationStateValue = parameterValue.ToObject<uint>(ref Cursor);
        }

        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool paramValueList = new LlrpListBool();
            paramValueList.AppendObject(LlrpConfigurationStateValue);
            return paramValueList;
        }
    }
}
