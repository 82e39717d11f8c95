/*
 * Outgoing enable-events-and-reports request with no GetMessageValue override, so its body comes
 * entirely from LlrpMessage.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class EnableEventsAndReportsMessage : LlrpMessage
    {
        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.EnableEventsAndReports; }
    }
}
