/*
 * Encodes and decodes the command part of an AccessSpec: a required tag spec, a list of op specs
 * and optional custom parameters. The parsing constructor finds these groups by type.
 * GetParameterValue writes them in a fixed order: tag spec, then op specs, then custom parameters.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AccessOperation
{
    public class AccessCommandParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.AccessCommand;

        public TagSpecParameter TagSpec { get; set; }

        /// <summary>
        /// List of Op Specs
        /// </summary>
        public List<LlrpParameter> OpSpec { get; set; }

        public List<CustomParameter> CustomExtensionPointList { get; set; }

        /// <summary>
        /// Used when building a command in code, with the properties set before serializing.
        /// </summary>
        public AccessCommandParameter()
        {
        }

        public AccessCommandParameter(LlrpListBool parameterValue)
        {
            var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
            
            // A tag spec is required: First throws InvalidOperationException when no
            // TagSpecParameter was parsed.
            TagSpec = (TagSpecParameter)parameters.First(p => p is TagSpecParameter);
            // Keeps only OpSpecParameter instances but leaves them typed as LlrpParameter.
            // Parameters that match none of the three filters are dropped.
            OpSpec = parameters.Where(p => p is OpSpecParameter).ToList();
            CustomExtensionPointList = parameters.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
        }

        internal override LlrpListBool GetParameterValue()
        {
            var parameterValue = new LlrpListBool();
            parameterValue.AppendObject(TagSpec);
            parameterValue.AppendObject(OpSpec);
            parameterValue.AppendObject(CustomExtensionPointList);
            return parameterValue;
        }
    }
}
