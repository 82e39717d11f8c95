/*
 * Decodes the C1G2 UHF RF mode table by parsing all nested parameters and keeping only the mode
 * entries.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2
{
    public class C1G2UhfRfModeTableParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2UhfrfModeTable;
        public List<C1G2UhRfModeTableEntryParameter> C1G2RfModeSet { get; private set; }

        public C1G2UhfRfModeTableParameter(LlrpListBool parameterValue)
        {
            var parameters = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor);
            // Unlike a plain Cast, the Where filter drops nested parameters of any other type
            // instead of throwing, and the entries keep their parsed order.
            C1G2RfModeSet = parameters.Where(p => p is C1G2UhRfModeTableEntryParameter).Cast<C1G2UhRfModeTableEntryParameter>().ToList();
        }
    }
}
