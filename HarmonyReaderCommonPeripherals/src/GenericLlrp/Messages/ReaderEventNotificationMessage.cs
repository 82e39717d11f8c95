/*
 * Incoming reader event notification: its constructor walks the parsed parameters of the body,
 * keeping the event data parameter and collecting any custom parameters.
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

    public class ReaderEventNotificationMessage : LlrpMessage
    {
        public override MessageTypeEnum MessageType => MessageTypeEnum.ReaderEventNotification;

        public ReaderEventNotificationDataParameter ReaderEventNotificationData { get; set; }

        public ReaderEventNotificationMessage(VersionEnum version, uint messageId, LlrpListBool messageValue)
        : base(version, messageId)
        {
            // Cursor is an inherited field advanced by the parser. Parameters of other types are
            // skipped without notice, and if more than one event data parameter appears, the last
            // one wins.
            foreach (var parameter in LlrpParameter.ParseLlrpParameters(messageValue, ref Cursor))
            {
                switch (parameter)
                {
                    case ReaderEventNotificationDataParameter readerEventNotificationDataParameter:
                        ReaderEventNotificationData = readerEventNotificationDataParameter;
                        break;
                    case CustomParameter customParameter:
                        // The list is created only when a custom parameter is present, so it stays
                        // null otherwise.
                        CustomExtensionPointList ??= new List<CustomParameter>();
                        CustomExtensionPointList.Add(customParameter);
                        break;
                }
            }
        }
    }
}
