/*
 * Holds a C1G2 tag spec of one or two target-tag patterns and converts it to and from an LLRP bit
 * list, writing the patterns back in the order they are read.
 */
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2
{
    public class C1G2TagSpecParameter : TagSpecParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2TagSpec;

        public C1G2TargetTagParameter TagPattern1 { get; set; }
        public C1G2TargetTagParameter TagPattern2 { get; set; }

        public C1G2TagSpecParameter()
        {
        }


        public C1G2TagSpecParameter(LlrpListBool parameterValue)
        {
            // Cast makes any nested parameter that is not a target tag throw; with none parsed,
            // TagPattern1 stays null, and TagPattern2 is set only when exactly two were parsed.
            var tagPatterns = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor).Cast<C1G2TargetTagParameter>().ToList();
            TagPattern1 = tagPatterns.FirstOrDefault();
            if (tagPatterns.Count == 2)
                TagPattern2 = tagPatterns[1];
        }


        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool llrpVal = new LlrpListBool();

            llrpVal.AppendObject(TagPattern1);
            llrpVal.AppendObject(TagPattern2);


            return llrpVal;
        }
    }
}
