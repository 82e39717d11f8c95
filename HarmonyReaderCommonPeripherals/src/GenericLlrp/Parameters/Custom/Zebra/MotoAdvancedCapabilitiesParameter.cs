/*
 * Decodes a Zebra capability report into a version number and five yes/no flags. The class only
 * parses: the constructor reads the fields in wire order from the shared Cursor after the Zebra
 * subtype, then skips the trailing padding.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

public class MotoAdvancedCapabilitiesParameter : ZebraCustomParameter
{
    public override ZebraCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ZebraCustomParameterSubtypeEnum.MotoAdvancedCapabilities;
    }
    
    public uint Version { get; set; }
    
    public bool CanReportPhase { get; set; }
    
    public bool CanSupportZone { get; set; }
    
    public bool CanSupportAntennaRfConfig { get; set; }
    
    public bool CanSupportPeriodicTagReports { get; set; }
    
    public bool CanSupportSledBatteryStatus { get; set; }

    /// <summary>
    /// Assumes that the Parameter subtype has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public MotoAdvancedCapabilitiesParameter(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        Version = parameterValue.ToObject<uint>(ref Cursor);
        CanReportPhase = parameterValue.ToObject<bool>(ref Cursor);
        CanSupportZone = parameterValue.ToObject<bool>(ref Cursor);
        CanSupportAntennaRfConfig = parameterValue.ToObject<bool>(ref Cursor);
        CanSupportPeriodicTagReports = parameterValue.ToObject<bool>(ref Cursor);
        CanSupportSledBatteryStatus = parameterValue.ToObject<bool>(ref Cursor);
        
        // Skips 3 reserved entries of the bool list; if each flag takes one entry, 5 flags plus 3
        // entries make 8, which keeps the next field on an octet boundary.
        Cursor += 3;
    }
}
