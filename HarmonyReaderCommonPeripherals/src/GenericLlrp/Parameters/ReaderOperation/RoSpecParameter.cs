/*
 * Models an ROSpec: id, priority and current state as fixed fields, followed by nested parameters.
 * Decoding reads the fixed fields, parses the rest with LlrpParameter.ParseLlrpParameters and
 * sorts the results by runtime type. GetParameterValue writes the fixed fields, then the boundary
 * spec, the spec list and the report spec, in that order. The start and stop triggers are reached
 * through RoBoundarySpec.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;
using System.Collections.Generic;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation
{
    public class RoSpecParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.RoSpec;

        public uint RoSpecId { get; set; }
        public byte Priority { get; set; }
        public CurrentStateEnum CurrentState { get; set; }
        public RoBoundarySpecParameter RoBoundarySpec { get; set; }
        public List<LlrpParameter> ListOfSpecs { get; set; }
        public RoReportSpecParameter RoReportSpec { get; set; }

        public RoSpecParameter() : base() { }
        public RoSpecParameter(LlrpListBool parameterValue)
        {
            RoSpecId = parameterValue.ToObject<uint>(ref Cursor);
            Priority = parameterValue.ToObject<byte>(ref Cursor);
            CurrentState = parameterValue.ToObject<CurrentStateEnum>(ref Cursor);

            List<LlrpParameter> parameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor);
            // The boundary spec is mandatory, since First throws InvalidOperationException when
            // none is present. It derives from TlvParameter, not SpecParameter, so it never lands
            // in ListOfSpecs. ListOfSpecs keeps every SpecParameter, such as loop or RF survey
            // specs, in arrival order. RoReportSpec is optional and stays null when missing.
            RoBoundarySpec = (RoBoundarySpecParameter)parameters.First(p => p is RoBoundarySpecParameter);
            ListOfSpecs = parameters.Where(p => p is SpecParameter).ToList();
            RoReportSpec = (RoReportSpecParameter)parameters.FirstOrDefault(p => p is RoReportSpecParameter);
        }

        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool paramValueList = new LlrpListBool();
            paramValueList.AppendObject(RoSpecId);
            paramValueList.AppendObject(Priority);
            paramValueList.AppendObject(CurrentState);

            paramValueList.AppendObject(RoBoundarySpec);
            paramValueList.AppendObject(ListOfSpecs);
            paramValueList.AppendObject(RoReportSpec);
            return paramValueList;
        }
    }
}
