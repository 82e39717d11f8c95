/*
 * Decodes a Zebra general-capabilities report into four yes/no flags. The class only parses: the
 * constructor reads the flags in wire order from the shared Cursor after the Zebra subtype.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

public class MotoGeneralCapabilitiesParameter : ZebraCustomParameter
{
    public override ZebraCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ZebraCustomParameterSubtypeEnum.MotoGeneralCapabilities;
    }

    public bool CanReportGeneralCustomParameter { get; set; }
    
    public bool CanReportReaderHardwarePartNumber { get; set; }
    
    public bool CanReportRadioVersion { get; set; }
    
    public bool CanSupportRadioPowerState { get; set; }
    
    /// <summary>
    /// Assumes that ParameterSubtype has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public MotoGeneralCapabilitiesParameter(LlrpListBool parameterValue) 
        : base(parameterValue)
    {
        CanReportGeneralCustomParameter = parameterValue.ToObject<bool>(ref Cursor);
        CanReportReaderHardwarePartNumber = parameterValue.ToObject<bool>(ref Cursor);
        CanReportRadioVersion = parameterValue.ToObject<bool>(ref Cursor);
        CanSupportRadioPowerState = parameterValue.ToObject<bool>(ref Cursor);
        
        // Skips 4 reserved entries; with one entry per flag, 4 flags plus 4 make 8, so the
        // following parameter starts on an octet boundary.
        Cursor += 4;
    }
}
