/*
 * Holds one antenna's configuration: an antenna id plus optional receiver and transmitter
 * settings, air-protocol inventory commands and custom extensions. Decoding reads the id, then
 * parses the nested parameters that follow and sorts them by runtime type. Encoding writes the id
 * and then the nested parameters in a fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration;

public class AntennaConfigurationParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType
        => ParameterTypeEnum.AntennaConfiguration;

    public ushort AntennaId { get; set; }
    public RfReceiverParameter RfReceiverSettings { get; set; }
    public RfTransmitterParameter RfTransmitterSettings { get; set; }
    public List<AirProtocolInventoryCommandParameter> AirProtocolInventoryCommandSettings { get; set; }
    public List<CustomParameter> CustomExtensionPointList { get; set; }

    public AntennaConfigurationParameter() : base()
    {
    }
    public AntennaConfigurationParameter(LlrpListBool parameterValue) : base()
    {
        AntennaId = parameterValue.ToObject<ushort>(ref Cursor);
        // Nested parameters are picked by type rather than position, so their order in the input
        // does not matter; only the first receiver and the first transmitter are kept.
        var sublist = LlrpParameter.ParseLlrpParameters(parameterValue, ref Cursor);
        // FirstOrDefault leaves the property null when no parameter of that type was parsed.
        RfReceiverSettings = (RfReceiverParameter)sublist.FirstOrDefault(p => p is RfReceiverParameter);
        RfTransmitterSettings = (RfTransmitterParameter)sublist.FirstOrDefault(p => p is RfTransmitterParameter);
        // Both lists come out empty, not null, when no matching parameters are present.
        AirProtocolInventoryCommandSettings = sublist.Where(p => p is AirProtocolInventoryCommandParameter).Cast<AirProtocolInventoryCommandParameter>().ToList();
        CustomExtensionPointList = sublist.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
    }

    internal override LlrpListBool  GetParameterValue()
    {
        LlrpListBool ret = new();
        ret.AppendObject(AntennaId);
        ret.AppendObject(RfReceiverSettings);
        ret.AppendObject(RfTransmitterSettings);
        ret.AppendObject(AirProtocolInventoryCommandSettings);
        ret.AppendObject(CustomExtensionPointList);
        return ret;
    }
}
