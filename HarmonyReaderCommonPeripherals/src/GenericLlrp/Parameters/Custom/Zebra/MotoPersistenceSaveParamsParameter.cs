/*
 * Holds three Zebra persistence switches (save configuration, save tag reports, and save tag
 * reports with event list) and converts them to and from an LLRP bit list. Parsing and encoding
 * use the same layout: the three flags in order, then 5 reserved entries.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

public class MotoPersistenceSaveParamsParameter : ZebraCustomParameter
{
    public override ZebraCustomParameterSubtypeEnum ParameterSubtype
    {
        get => ZebraCustomParameterSubtypeEnum.MotoPersistenceSaveParams;
    }
    
    public bool SaveConfiguration { get; set; }
    
    public bool SaveTagReports { get; set; }
    
    public bool SaveTagReportsWithEventList { get; set; }

    public MotoPersistenceSaveParamsParameter()
    {
    }

    /// <summary>
    /// Assumes that the Parameter subtype has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public MotoPersistenceSaveParamsParameter(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        SaveConfiguration = parameterValue.ToObject<bool>(ref Cursor);
        SaveTagReports = parameterValue.ToObject<bool>(ref Cursor);
        SaveTagReportsWithEventList = parameterValue.ToObject<bool>(ref Cursor);
        
        // Skips the 5 padding entries; 3 flags plus 5 make 8.
        Cursor += 5;
    }

    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AddRange(base.GetParameterValue());

        parameterValue.AppendObject(SaveConfiguration);
        parameterValue.AppendObject(SaveTagReports);
        parameterValue.AppendObject(SaveTagReportsWithEventList);
        // Must match the 5 entries the constructor skips, or a round trip would shift every field
        // that follows.
        parameterValue.AppendReservedBits(5);

        return parameterValue;
    }
}
