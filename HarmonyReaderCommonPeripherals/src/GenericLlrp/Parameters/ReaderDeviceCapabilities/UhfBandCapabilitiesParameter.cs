using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;

// 16.2.4.1.2 UHF Band Capabilities
// This parameter describes the UHF regulatory region for which the message is valid. This parameter has
// the following format: Parameter Type; Length; {TransmitPowerTable}; {FrequencyInformation}; 
// {UHFC1G2RFModeTable}; [Custom …]
public class UhfBandCapabilitiesParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.UhfBandCapabilities;

    public List<TransmitPowerLevelTableEntryParameter> TransmitPowerTable { get; private set; }
    
    public FrequencyInformationParameter FrequencyInformation { get; private set; }
    
    public C1G2UhfRfModeTableParameter UhfRfModeTable { get; private set; }
    
    /// <summary>
    /// Unlike the optional blocks, a missing frequency information or RF mode table makes First
    /// throw InvalidOperationException.
    /// </summary>
    public UhfBandCapabilitiesParameter(LlrpListBool parameterValue)
    {
        var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
        TransmitPowerTable = parameters!.Where(p => p is TransmitPowerLevelTableEntryParameter).Cast<TransmitPowerLevelTableEntryParameter>().ToList();
        FrequencyInformation = (FrequencyInformationParameter)parameters!.First(p => p is FrequencyInformationParameter);
        UhfRfModeTable = (C1G2UhfRfModeTableParameter)parameters!.First(p => p is C1G2UhfRfModeTableParameter);
    }
}
