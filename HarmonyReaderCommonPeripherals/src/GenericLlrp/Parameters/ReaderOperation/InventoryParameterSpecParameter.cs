/*
 * Represents an inventory parameter spec with an id, a protocol id and nested parameters. Decoding
 * reads the two fixed fields, then hands the rest of the value to
 * LlrpParameter.ParseLlrpParameters, which advances the shared Cursor. The parsed results are
 * split by runtime type into antenna configurations and custom extensions. Encoding writes the
 * fixed fields and then both lists.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using System.Collections.Generic;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation
{
    public class InventoryParameterSpecParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.InventoryParameterSpec;

        public ushort InventoryParameterSpecId { get; set; }
        public ProtocolIdEnum ProtocolId { get; set; }
        public List<AntennaConfigurationParameter> AntennaConfiguration { get; set; }
        public List<CustomParameter> CustomExtensionPointList { get; set; }

        public InventoryParameterSpecParameter() { }

        public InventoryParameterSpecParameter(LlrpListBool parameterValue)
        {
            InventoryParameterSpecId = parameterValue.ToObject<ushort>(ref Cursor);
            ProtocolId = parameterValue.ToObject<ProtocolIdEnum>(ref Cursor);

            // Nested parameters of any other type are dropped. A spec with no parameters of a
            // given kind yields an empty list, not null.
            List<LlrpParameter> parameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor);
            AntennaConfiguration = parameters.Where(p => p is AntennaConfigurationParameter).Cast<AntennaConfigurationParameter>().ToList();
            CustomExtensionPointList = parameters.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
        }

        internal override LlrpListBool GetParameterValue()
        {
            LlrpListBool paramValueList = new LlrpListBool();
            paramValueList.AppendObject(InventoryParameterSpecId);
            paramValueList.AppendObject(ProtocolId);

            paramValueList.AppendObject(AntennaConfiguration);
            paramValueList.AppendObject(CustomExtensionPointList);
            return paramValueList;
        }
    }
}
