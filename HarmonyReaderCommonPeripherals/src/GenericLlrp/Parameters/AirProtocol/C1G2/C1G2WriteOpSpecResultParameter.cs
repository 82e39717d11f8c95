/*
 * Decodes the result of a C1G2 write operation from an LLRP bit list.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2
{
    public class C1G2WriteOpSpecResultParameter : OpSpecResultParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2WriteOpSpecResult;
        public ushort OpSpecId { get; set; }
        public ushort NumWordsWritten { get; set; }

        public C1G2WriteOpSpecResultEnum Result { get; set; }

        public C1G2WriteOpSpecResultParameter(LlrpListBool parameterValue)
        {
            
            // The result code comes first on the wire, ahead of the OpSpec ID, even though the
            // properties are declared the other way; NumWordsWritten is read last as a 16-bit
            // count.
            Result = parameterValue.ToObject<C1G2WriteOpSpecResultEnum>(ref Cursor, null);
            OpSpecId = parameterValue.ToObject<ushort>(ref Cursor, null);
            NumWordsWritten = parameterValue.ToObject<ushort>(ref Cursor, null);
        }

    }
}
