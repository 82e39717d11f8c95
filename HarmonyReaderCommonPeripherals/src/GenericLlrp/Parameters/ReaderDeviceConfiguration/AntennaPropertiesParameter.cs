/*
 * Decodes antenna properties in wire order: a connected flag, seven reserved bits, then the
 * antenna id and a signed gain. Only decoding is present.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceConfiguration
{
    public class AntennaPropertiesParameter : TlvParameter
    {
        public override ParameterTypeEnum ParameterType => ParameterTypeEnum.AntennaProperties;

        public ushort AntennaId { get; set; }
        public short AntennaGain { get; set; }
        public bool AntennaConnected { get; set; }

        public AntennaPropertiesParameter(LlrpListBool parameterValue)
        {
            AntennaConnected = parameterValue.ToObject<bool>(ref Cursor);
            // Steps past seven reserved bits, the same width the encoding types write with
            // AppendReservedBits(7). Without this step, AntennaId would be read seven positions
            // too early and the gain would shift as well.
            Cursor += 7;
            AntennaId = parameterValue.ToObject<ushort>(ref Cursor);
            AntennaGain = parameterValue.ToObject<short>(ref Cursor);
        }
    }
}
