/*
 * Reads and writes one C1G2 target-tag pattern as an LLRP bit list; the constructor and
 * GetParameterValue walk the same field order, so a change to one must be mirrored in the other.
 */
using System.Collections;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2
{
    public class C1G2TargetTagParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2TargetTag;

        public MemoryBankEnum Mb { get; set; }
        public ushort Pointer { get; set; }
        public BitArray TagMask { get; set; } = new BitArray(0);
        public BitArray TagData { get; set; } = new BitArray(0);
        public bool Match { get; set; }

        public C1G2TargetTagParameter()
        {
        }


        public C1G2TargetTagParameter(LlrpListBool parameterValue)
        {
            // Fields are read in wire order with Cursor advancing: memory bank in 2 bits, the
            // match flag, then 5 skipped reserved bits that pair with AppendReservedBits(5) on
            // write.
            Mb = parameterValue.ToObject<MemoryBankEnum>(ref Cursor, 2);
            Match = parameterValue.ToObject<bool>(ref Cursor, null);
            Cursor += 5;
            Pointer = parameterValue.ToObject<ushort>(ref Cursor, null);
            // Each bit array is preceded by a 16-bit count of bits, which sets how many bits the
            // following read takes.
            var tagMaskLength = parameterValue.ToObject<ushort>(ref Cursor, null);
            TagMask = parameterValue.ToObject<BitArray>(ref Cursor, tagMaskLength);
            var tagDataLength = parameterValue.ToObject<ushort>(ref Cursor, null);
            TagData = parameterValue.ToObject<BitArray>(ref Cursor, tagDataLength);
        }


        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool llrpVal = new LlrpListBool();
            // Counts are cast to ushort to fill the 16-bit length fields the constructor reads
            // back; with the default empty arrays both lengths are written as 0.
            ushort tagMaskLength = (ushort)TagMask.Count;
            ushort tagDataLength = (ushort)TagData.Count;


            llrpVal.AppendObject(Mb, 2);
            llrpVal.AppendObject(Match);
            llrpVal.AppendReservedBits(5);
            llrpVal.AppendObject(Pointer);
            llrpVal.AppendObject(tagMaskLength);
            llrpVal.AppendObject(TagMask);
            llrpVal.AppendObject(tagDataLength);
            llrpVal.AppendObject(TagData);

            return llrpVal;
        }
    }
}
