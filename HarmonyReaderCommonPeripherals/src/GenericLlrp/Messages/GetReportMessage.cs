/*
 * A parameterless GET_REPORT request, identified only by its message type, with no payload fields.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

// 23.18.3. GET_REPORT

// Single tag reports ad-hoc
public class GetReportMessage : LlrpMessage
{
    public override MessageTypeEnum MessageType => MessageTypeEnum.GetReport;

    public GetReportMessage()
    {
    }
}
