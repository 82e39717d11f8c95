/*
 * Incoming RO access report: its constructor parses the body's parameters and keeps every tag
 * report in arrival order, plus any custom parameters.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    using System.Collections.Generic;
    using DataTypes;
    using Enums;
    using Newtonsoft.Json;
    using Parameters;
    using Parameters.Custom;
    using Parameters.ReportsNotificationsAndKeepAlives;

    public class RoAccessReportMessage : LlrpMessage
    {
        public override MessageTypeEnum MessageType => MessageTypeEnum.RoAccessReport;

        public List<TagReportDataParameter> InventoryAccessReportData { get; private set; }

        public RoAccessReportMessage(VersionEnum version, uint messageId, LlrpListBool messageValue)
        : base(version, messageId)
        {
            // Parameters that are neither tag reports nor custom parameters are ignored.
            foreach (var parameter in LlrpParameter.ParseLlrpParameters(messageValue, ref Cursor))
            {
                switch (parameter)
                {
                    case TagReportDataParameter tagReportDataParameter:
                        // Created on the first tag report, so a report with no tag data leaves
                        // InventoryAccessReportData null rather than empty.
                        InventoryAccessReportData ??= new List<TagReportDataParameter>();
                        InventoryAccessReportData.Add(tagReportDataParameter);
                        break;
                    case CustomParameter customParameter:
                        // Also created lazily, so it is null when the report has no custom
                        // parameters.
                        CustomExtensionPointList ??= new List<CustomParameter>();
                        CustomExtensionPointList.Add(customParameter);
                        break;
                }
            }
        }
    }
}
