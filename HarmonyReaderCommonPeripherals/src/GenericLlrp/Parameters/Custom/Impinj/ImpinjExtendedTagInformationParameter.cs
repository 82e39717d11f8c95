/*
 * Decodes a custom LLRP tag-report parameter. It parses every nested parameter after the base
 * fields and sorts them by type into EPC data entries, one direction report, and multi-ack
 * sequence entries.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjExtendedTagInformationParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.ExtendedTagInformation;

    public List<EpcDataParameter> EpcData { get; set; }
    public ImpinjDirectionReportDataParameter DirectionReportData { get; set; }
    public List<ImpinjMultiAckSequenceReportDataParameter> MultiAckSequenceReportData { get; set; }
    
    public ImpinjExtendedTagInformationParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        // Everything after the base fields is parsed as nested parameters; nothing is read at a
        // fixed offset.
        var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
        // The lists keep every match in parse order and are empty rather than null when nothing
        // matches; DirectionReportData takes only the first match and is null if there is none.
        EpcData = parameters.Where(p => p is EpcDataParameter).Cast<EpcDataParameter>().ToList();
        DirectionReportData = (ImpinjDirectionReportDataParameter)parameters.FirstOrDefault(p => p is ImpinjDirectionReportDataParameter);
        MultiAckSequenceReportData = parameters.Where(p => p is ImpinjMultiAckSequenceReportDataParameter).Cast<ImpinjMultiAckSequenceReportDataParameter>().ToList();
    }
}
