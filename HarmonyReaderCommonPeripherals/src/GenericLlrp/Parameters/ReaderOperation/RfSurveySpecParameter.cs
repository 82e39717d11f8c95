/*
 * RF survey spec with no fields of its own. As a SpecParameter, it lands in
 * RoSpecParameter.ListOfSpecs.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation
{
    public class RfSurveySpecParameter : SpecParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.RfSurveySpec;

        public RfSurveySpecParameter() : base() { }
    }
}
