using System.Collections.Generic;
using System.Xml.Serialization;
using HarmonyCommon.Models.Readers;
using MongoDB.Bson.Serialization.Attributes;
using MessagePack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    /// <summary>
    /// Represents a message sent to a ReadPoint and a command executed. The primary way to manipulate a ReadPoint in this SDK.
    /// </summary>
    public class ReadPointTrigger : ReadPointItem
    {
        /// <summary>
        /// The main defining feature of a trigger - what does the trigger do? RFID operation, Zebra printer operation, etc.
        /// </summary>
        public ReadPointTriggerType Type { get; set; }
        /// <summary>
        /// Whether to bridge this trigger on an alternate hardware - for example, to another ReadPoint or another RFID system.
        /// </summary>
        public bool? Bridged { get; set; }
        /// <summary>
        /// This is a carrier for any extraneous information that you may want to be sent as part of this trigger. For example if you want to send
        /// information back and forth between a Bridge Controller and some other control system. It's arbitrary JSON, but should probably be kept small.
        /// If you want to save state long-term in the database, you should create a custom collection.
        /// </summary>
        [BsonIgnore]
        [XmlIgnore]
        [IgnoreMember]
        public JToken AdditionalInformation { get; set; }

        /// <summary>
        /// This is the stored and MessagePack-facing form of AdditionalInformation, since the
        /// JToken itself is ignored by those serializers. Setting null leaves the existing token in
        /// place, and text that is not JSON throws from JToken.Parse.
        /// </summary>
        [JsonIgnore]
        [BsonIgnoreIfNull]
        public string AdditionalInformationSerialized
        {
            get
            {
                return AdditionalInformation?.ToString(Formatting.None);
            }
            set
            {
                if (value != null) AdditionalInformation = JToken.Parse(value);
            }
        }

        // One of these to be populated depending on what type of trigger this is
        public RfidTriggerParameters Rfid { get; set; }

        // One of these to be populated depending on what type of trigger this is
        public RfidAccessParameters RfidAccess { get; set; }

        /// <summary>
        /// Like the other parameter properties below, this is expected to be set only when it
        /// matches Type.
        /// </summary>
        public PrinterPrintParameters PrinterPrint { get; set; }

        public PrinterPauseParameters PrinterPause { get; set; }

        public AutomationUserAttentionRequiredParameters AutomationUserAttentionRequired { get; set; }

        public AutomationContainerParameters AutomationContainer { get; set; }

        public UpdateDeviceFirmwareParameters UpdateDeviceFirmware { get; set; }

        /// <summary>
        /// The states to apply to the general-purpose outputs.
        /// </summary>
        public List<GpioState> Gpo { get; set; }
        public SoundParameters Sound { get; set; }

        public BarcodeTriggerParameters Barcode { get; set; }

        public StreamParameters Stream { get; set; }

        /// <summary>
        /// Unlike its siblings, this property name repeats its type name.
        /// </summary>
        public RotateAntennaParameters RotateAntennaParameters { get; set; }
    }
}
