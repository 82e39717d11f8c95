using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;

// 16.2.4.1.1 Regulatory Capabilities
// This parameter returns a description of the FCC US 902-928 MHz band implementation. This parameter
// has the following format: Parameter Type; Length; CountryCode; CommunicationsStandard;
// {UHFBandCapabilities}; [Custom …].
public class RegulatoryCapabilitiesParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.RegulatoryCapabilities;
    
    public ushort CountryCode { get; private set; }
    
    public CommunicationsStandardEnum CommunicationsStandard { get; private set; }
    
    public UhfBandCapabilitiesParameter UhfBandCapabilities { get; private set; }
    
    public List<Custom.CustomParameter> CustomExtensionPointList { get; private set; }

    /// <summary>
    /// CustomExtensionPointList is never filled here, so it stays null; only the first UHF band
    /// block is kept.
    /// </summary>
    public RegulatoryCapabilitiesParameter(LlrpListBool parameterValue)
    {
        CountryCode = parameterValue.ToObject<ushort>(ref Cursor);
        // The width read for CommunicationsStandard depends on how ToObject sizes
        // CommunicationsStandardEnum.
        CommunicationsStandard = parameterValue.ToObject<CommunicationsStandardEnum>(ref Cursor);
        var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
        UhfBandCapabilities = (UhfBandCapabilitiesParameter)parameters!.FirstOrDefault(p => p is UhfBandCapabilitiesParameter);
    }
}
