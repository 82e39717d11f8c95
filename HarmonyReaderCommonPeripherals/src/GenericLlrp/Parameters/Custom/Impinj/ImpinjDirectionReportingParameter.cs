/*
 * Encodes and decodes a custom LLRP parameter holding four report-enable flags and a diagnostic
 * level byte. The constructor reads the fields in the same order and at the same widths that
 * GetParameterValue appends them.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjDirectionReportingParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.DirectionReporting;

    public bool EnableUpdateReport { get; set; }
    public bool EnableEntryReport { get; set; }
    public bool EnableExitReport { get; set; }
    public bool EnableDiagnosticReport { get; set; }
    public byte DiagnosticReportLevel { get; set; }

    public ImpinjDirectionReportingParameter() { }

    public ImpinjDirectionReportingParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        // Each flag is read as a single bit, so the four flags plus the four skipped bits below
        // fill exactly eight bits before the level byte.
        EnableUpdateReport = parameterValue.ToObject<bool>(ref Cursor, 1);
        EnableEntryReport = parameterValue.ToObject<bool>(ref Cursor, 1);
        EnableExitReport = parameterValue.ToObject<bool>(ref Cursor, 1);
        EnableDiagnosticReport = parameterValue.ToObject<bool>(ref Cursor, 1);
        // Skips the four reserved bits that GetParameterValue writes with AppendReservedBits(4);
        // dropping either side would shift DiagnosticReportLevel by four bits.
        Cursor += 4;
        DiagnosticReportLevel = parameterValue.ToObject<byte>(ref Cursor);
    }

    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        parameterValueList.AppendObject(EnableUpdateReport);
        parameterValueList.AppendObject(EnableEntryReport);
        parameterValueList.AppendObject(EnableExitReport);
        parameterValueList.AppendObject(EnableDiagnosticReport);
        parameterValueList.AppendReservedBits(4);
        parameterValueList.AppendObject(DiagnosticReportLevel);
        // The base's nested custom parameters go last, after the level byte.
        parameterValueList.AppendObject(ImpinjCustomParameterList);
        return parameterValueList;
    }
}
