/*
 * Describes when and how reports are produced: a report trigger, a count N, an optional tag report
 * content selector, and custom extensions taken from the nested parameters. The constructor reads
 * the trigger and N in wire order before parsing nested parameters, and GetParameterValue writes
 * the same four items in that order.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

using System.Collections.Generic;
using System.Linq;

using Enums;

using Custom;

using DataTypes;

/// <summary>
/// 16.2.6.5 RoReportSpec Parameter
/// </summary>
public class RoReportSpecParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.RoReportSpec;

    public RoReportTriggerEnum RoReportTrigger { get; set; }

    /// <summary>
    /// N specifies how many tag reports should be included in the RO_ACCESS_REPORT message.
    /// </summary>
    public ushort N { get; set; }

    public TagReportContentSelectorParameter? ReportContents { get; set; }

    public List<CustomParameter>? CustomExtensionPointList { get; set; }

    public RoReportSpecParameter()
    {

    }

    public RoReportSpecParameter(LlrpListBool parameterValue)
    {
        this.RoReportTrigger = parameterValue.ToObject<RoReportTriggerEnum>(ref this.Cursor)!;
        // N is read as a 16-bit value right after the trigger enum, so its position depends on how
        // wide the enum is encoded.
        this.N = parameterValue.ToObject<ushort>(ref this.Cursor)!;

        var parameters = ParseLlrpParameters(parameterValue, ref this.Cursor);

        // Stays null if no content selector was sent, and only the first one is kept.
        this.ReportContents = (TagReportContentSelectorParameter)parameters.FirstOrDefault(p => p is TagReportContentSelectorParameter)!;
        this.CustomExtensionPointList = parameters?.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
    }

    internal override LlrpListBool GetParameterValue()
    {
        var ret = new LlrpListBool();

        ret.AppendObject(this.RoReportTrigger);
        ret.AppendObject(this.N);
        ret.AppendObject(this.ReportContents);
        ret.AppendObject(this.CustomExtensionPointList);

        return ret;
    }
}
