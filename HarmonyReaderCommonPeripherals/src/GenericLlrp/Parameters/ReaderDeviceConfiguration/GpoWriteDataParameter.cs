/*
 * Carries a GPO write: port number, data flag and seven reserved bits. The LlrpListBool
 * constructor decodes them and GetParameterValue encodes them in that same order, so a decoded
 * instance re-encodes to the same field layout.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceConfiguration
{
    public class GpoWriteDataParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.GpoWriteData;

        public ushort GpoPortNum { get; set; }
        public bool GpoData { get; set; }

        public GpoWriteDataParameter() : base() { }
        public GpoWriteDataParameter(LlrpListBool parameterValue)
        {
            GpoPortNum = parameterValue.ToObject<ushort>(ref Cursor);
            GpoData = parameterValue.ToObject<bool>(ref Cursor);
            // Consumes the trailing padding so Cursor ends past the whole value, mirrored by
            // AppendReservedBits(7) below.
            Cursor += 7;
        }

        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool paramValueList = new LlrpListBool();
            paramValueList.AppendObject(GpoPortNum);
            paramValueList.AppendObject(GpoData);
            paramValueList.AppendReservedBits(7);
            return paramValueList;
        }
    }
}
