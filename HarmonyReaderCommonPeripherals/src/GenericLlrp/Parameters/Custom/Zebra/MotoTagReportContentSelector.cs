using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

/// <summary>
/// Selects which extra fields the reader adds to tag reports: four one-bit flags and 28 reserved
/// bits.
/// </summary>
public class MotoTagReportContentSelector : ZebraCustomParameter
{
    public override ZebraCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ZebraCustomParameterSubtypeEnum.MotoTagReportContentSelector;
    }
    
    /// If set, zone ID is always included in Zebra extensions.
    public bool EnableZoneId { get; set; }

    /// If set, zone name is always included in Zebra extensions.
    public bool EnableZoneName { get; set; }

    /// If set, antenna physical port configuration is always included in Zebra extensions.
    public bool EnableAntennaPhysicalPortconfig { get; set; }

    /// If set, phase is always included in Zebra extensions.
    public bool EnablePhase { get; set; }
    
    public MotoTagReportContentSelector() 
    {
    }

    /// <summary>
    /// Assumes that the Parameter subtype has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public MotoTagReportContentSelector(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        // Four one-bit flags in wire order: zone ID, zone name, physical port config, phase.
        EnableZoneId = parameterValue.ToObject<bool>(ref Cursor);
        EnableZoneName = parameterValue.ToObject<bool>(ref Cursor);
        EnableAntennaPhysicalPortconfig = parameterValue.ToObject<bool>(ref Cursor);
        EnablePhase = parameterValue.ToObject<bool>(ref Cursor);
        
        // Skips 28 reserved bits so four flags plus padding fill 32 bits (4 + 28 = 32).
        Cursor += 28;
    }

    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AddRange(base.GetParameterValue());
        
        parameterValue.AppendObject(EnableZoneId);
        parameterValue.AppendObject(EnableZoneName);
        parameterValue.AppendObject(EnableAntennaPhysicalPortconfig);
        parameterValue.AppendObject(EnablePhase);
        // Must match the 28 bits skipped in parsing, or the reader will see a wrong parameter
        // length.
        parameterValue.AppendReservedBits(28);

        return parameterValue;
    }
}
