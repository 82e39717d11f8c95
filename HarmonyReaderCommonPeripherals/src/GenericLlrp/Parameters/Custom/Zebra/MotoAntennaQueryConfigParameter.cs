using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

/// This parameter is not documented in the Zebra documentation even
/// though Moto/Zebra SDKs are known to use this parameter. We only know
/// of its existence from using WireShark to trace the packets sent from
/// Zebra's RFID SDK.
public class MotoAntennaQueryConfigParameter : ZebraCustomParameter
{
    public override ZebraCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ZebraCustomParameterSubtypeEnum.MotoAntennaQueryConfig;
    }
    
    /// <summary>
    /// Indicates whether to enable Sl_All for all subsequent QUERY
    /// commands specified by this RFID_Antenna. Sl_All is described
    /// in 11.3.2.6.3.2, in ISO/CD 18000-63, assuming version control
    /// and revision record remains consistent with version associated
    /// with this document.
    /// </summary>
    public bool EnableSlAll { get; set; }
    
    /// <summary>
    /// Indicates whether to enable A<->B flip when this
    /// ZebraAntennaStopTrigger has been triggered.
    /// </summary>
    public bool EnableABFlip { get; set; }

    public MotoAntennaQueryConfigParameter()
    {
    }

    /// <summary>
    /// Assumes that the Parameter subtype has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public MotoAntennaQueryConfigParameter(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        // Two one-bit flags, EnableSlAll then EnableABFlip, in wire order.
        EnableSlAll = parameterValue.ToObject<bool>(ref Cursor);
        EnableABFlip = parameterValue.ToObject<bool>(ref Cursor);

        // Skips 14 reserved bits so the two flags plus padding fill 16 bits (2 + 14 = 16).
        Cursor += 14;
    }

    /// <summary>
    /// Returns the raw parameter value that constructs
    /// this parameter.
    /// </summary>
    /// <returns></returns>
    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AddRange(base.GetParameterValue());
        
        parameterValue.AppendObject(EnableSlAll);
        parameterValue.AppendObject(EnableABFlip);
        // Reserved padding must match the 14 bits skipped when parsing, otherwise the parameter
        // length is off by those bits.
        parameterValue.AppendReservedBits(14);

        return parameterValue;
    }
}
