/*
 * Decodes an inventory notification: a five-byte header, followed on success by an ID buffer that
 * IdBufferParser turns into read-point observations using the given RFID settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Notifications
{
    public class SoltaLinNotificationInventory : SoltaLinNotification
    {
        /// <summary>
        /// The header is read whatever the status, so at least five bytes are needed. Byte 0 is the
        /// stopped flag (only 1 means true), byte 1 the rounds done, bytes 2–3 a host-order 16-bit
        /// collision count, and byte 4 the last Q value.
        /// </summary>
        public SoltaLinNotificationInventory(byte status, List<byte> payload, SettingsRfid settingsRfid) : base(status)
        {
            this.Stopped = payload[0] == 1;
            this.RoundsDone = payload[1];
            var collisionsArray = payload.GetRange(2, 2).ToArray();
            this.NumberOfCollisions = BitConverter.ToInt16(collisionsArray, 0);
            this.LastQValue = payload[4];
            // Observations starts empty and is replaced only when Status is 0, so it is never
            // null.
            this.Observations = new List<ReadPointObservation>();
            if (this.Status == 0)
            {
                this.Observations = new IdBufferParser(payload.Skip(5).ToList(), settingsRfid).Observations;
            }
        }
        
        protected override CommandEnum Command => CommandEnum.NotInventory;

        public bool Stopped { get; }
        
        public byte RoundsDone { get; }
        
        public int NumberOfCollisions { get; }
        
        public byte LastQValue { get; }
        
        public List<ReadPointObservation> Observations { get; }
    }
}
