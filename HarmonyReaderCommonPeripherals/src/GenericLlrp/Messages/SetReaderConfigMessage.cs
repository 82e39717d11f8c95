/*
 * Outgoing request that changes reader configuration. It has no parsing constructor;
 * GetMessageValue lays out the body, and the base class adds the header when the message is
 * serialised. Only the order of appends fixes the wire layout of the body.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    using System.Collections.Generic;
    using DataTypes;
    using Enums;
    using Newtonsoft.Json;
    using Parameters;
    using Parameters.ReaderDeviceConfiguration;
    using Parameters.ReportsNotificationsAndKeepAlives;

    public class SetReaderConfigMessage : LlrpMessage
    {
        public override MessageTypeEnum MessageType => MessageTypeEnum.SetReaderConfig;

        /// <summary>
        /// Set true to restore all reader settings to their factory default values.
        /// </summary>
        public bool ResetToFactoryDefault { get; set; }
        public ReaderEventNotificationSpecParameter ReaderEventNotificationSpec { get; set; }
        public KeepaliveSpecParameter KeepaliveSpec { get; set; }
        public List<GpoWriteDataParameter> GpoWriteData { get; set; }
        public List<GpiPortCurrentStateParameter> GpiPortCurrentState { get; set; }
        public EventsAndReportsParameter EventsAndReports { get; set; }

        /// <summary>
        /// Body layout: one flag bit, 7 reserved bits, then the optional parameters in a fixed
        /// order and the custom extensions last. Reordering these appends changes the bytes on the
        /// wire.
        /// </summary>
        internal override LlrpListBool GetMessageValue()
        {
            var messageValue = new LlrpListBool();
            messageValue.AppendObject(ResetToFactoryDefault);
            // Padding after the flag bit so that the parameters start on a byte boundary.
            messageValue.AppendReservedBits(7);
            messageValue.AppendObject(ReaderEventNotificationSpec);
            messageValue.AppendObject(KeepaliveSpec);
            messageValue.AppendObject(GpoWriteData);
            messageValue.AppendObject(GpiPortCurrentState);
            messageValue.AppendObject(EventsAndReports);
            messageValue.AppendObject(CustomExtensionPointList);
            return messageValue;
        }
    }
}
