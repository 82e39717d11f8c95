/*
 * Decodes a diagnose-report notification whose payload is a fixed run of eighteen 4-byte integers,
 * 72 bytes in all. The constructor walks the payload with a running index. It moves four bytes per
 * field, in the order the properties are declared, and converts each slice with BitConverter. The
 * parsed counters are exposed as settable properties, and the base class receives only the status
 * byte.
 */
using System;
using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Notifications
{
    public class SoltaLinNotificationDiagnoseReport : SoltaLinNotification
    {
        /// <summary>
        /// Flags keeps the raw 32-bit value; none of its bits are decoded here.
        /// </summary>
        public int Flags { get; set; }
        public int Uptime { get; set; }
        public int RfActiveTime { get; set; }
        public int Temperature { get; set; }
        public int BytesIn { get; set; }
        public int BytesOut { get; set; }
        public int BytesIgnored { get; set; }
        public int AntennaErrors { get; set; }
        public int HwErrors { get; set; }
        public int InvTags { get; set; }
        public int InvColl { get; set; }
        public int ReadTags { get; set; }
        public int ReadErrors { get; set; }
        public int WriteTags { get; set; }
        public int WriteErrors { get; set; }
        public int ErrorConditions { get; set; }
        public int SetupErrors { get; set; }
        public int InvalidCommands { get; set; }
        
        /// <summary>
        /// Fields are read strictly in sequence, so reordering any two blocks below shifts every
        /// later value. A payload shorter than 72 bytes makes GetRange throw ArgumentException, and
        /// bytes past offset 72 are ignored. Parsing runs whatever the status byte is, so even an
        /// error status needs the full payload.
        /// </summary>
        public SoltaLinNotificationDiagnoseReport(byte status, List<byte> payload) : base(status)
        {
            int index = 0;
            var flags = payload.GetRange(index, 4).ToArray();
            // BitConverter uses the host byte order; on a little-endian host the bytes 10 00 00 00
            // give 16.
            this.Flags = BitConverter.ToInt32(flags, 0);
            // Each field takes four bytes, so field n (counting from zero) starts at offset 4 × n;
            // Temperature, the fourth field, starts at 12.
            index += 4;

            var uptime = payload.GetRange(index, 4).ToArray();
            this.Uptime = BitConverter.ToInt32(uptime, 0);
            index += 4;
            
            var rfActiveTime = payload.GetRange(index, 4).ToArray();
            this.RfActiveTime = BitConverter.ToInt32(rfActiveTime, 0);
            index += 4;
            
            // Temperature
            var temperature = payload.GetRange(index, 4).ToArray();
            this.Temperature = BitConverter.ToInt32(temperature, 0);
            index += 4;
            
            // Bytes in
            var bytesIn = payload.GetRange(index, 4).ToArray();
            this.BytesIn = BitConverter.ToInt32(bytesIn, 0);
            index += 4;
            
            // Bytes out
            var bytesOut = payload.GetRange(index, 4).ToArray();
            this.BytesOut = BitConverter.ToInt32(bytesOut, 0);
            index += 4;
            
            var bytesIgnored = payload.GetRange(index, 4).ToArray();
            this.BytesIgnored = BitConverter.ToInt32(bytesIgnored, 0);
            index += 4;
            
            // Antenna Errors
            var antennaErrors = payload.GetRange(index, 4).ToArray();
            this.AntennaErrors = BitConverter.ToInt32(antennaErrors, 0);
            index += 4;
            
            // HW Errors
            var hwErrors = payload.GetRange(index, 4).ToArray();
            this.HwErrors = BitConverter.ToInt32(hwErrors, 0);
            index += 4;          
            
            // Inv Tags
            var invTags = payload.GetRange(index, 4).ToArray();
            this.InvTags = BitConverter.ToInt32(invTags, 0);
            index += 4;
            
            // Inv Collisions
            var invCollisions = payload.GetRange(index, 4).ToArray();
            this.InvColl = BitConverter.ToInt32(invCollisions, 0);
            index += 4;
            
            // Read Tags
            var readTags = payload.GetRange(index, 4).ToArray();
            this.ReadTags = BitConverter.ToInt32(readTags, 0);
            index += 4;
            
            // Read Errors
            var readErrors = payload.GetRange(index, 4).ToArray();
            this.ReadErrors = BitConverter.ToInt32(readErrors, 0);
            index += 4;

            // Write Tags
            var writeTags = payload.GetRange(index, 4).ToArray();
            this.WriteTags = BitConverter.ToInt32(writeTags, 0);
            index += 4;

            var writeErrors = payload.GetRange(index, 4).ToArray();
            this.WriteErrors = BitConverter.ToInt32(writeErrors, 0);
            index += 4;

            // Error Conditions
            var errorConditions = payload.GetRange(index, 4).ToArray();
            // ErrorConditions is the sixteenth field, so it is read from offset 60.
            this.ErrorConditions = BitConverter.ToInt32(errorConditions, 0);
            index += 4;
            
            var setupErrors = payload.GetRange(index, 4).ToArray();
            this.SetupErrors = BitConverter.ToInt32(setupErrors, 0);
            index += 4;
            
            var invalidCommands = payload.GetRange(index, 4).ToArray();
            // InvalidCommands is the last field, read from offsets 68 to 71; no index advance
            // follows because nothing is read after it.
            this.InvalidCommands = BitConverter.ToInt32(invalidCommands, 0);
        }

        /// <summary>
        /// Identifies this message to the base class as the diagnose-report notification.
        /// </summary>
        protected override CommandEnum Command => CommandEnum.NotDiagnoseReport;
    }
}
