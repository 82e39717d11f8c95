/*
 * Decodes an I/O change notification into its source, optional pin number and direction, read from
 * a two-byte payload.
 */
using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Notifications
{
    public class SoltaLinNotificationIoChange : SoltaLinNotification
    {
        protected override CommandEnum Command => CommandEnum.NotIoChange;
        
        public SoltaLinNotificationIoChange(byte status, List<byte> payload) : base(status)
        {
            // Codes 0x80 and 0x81 name the two sensors and leave Pin null; any other byte is a
            // zero-based pin index, so raw 0 becomes pin 1 and raw 3 becomes pin 4.
            if (payload[0] == 0x80)
            {
                this.Source = GpioSource.TapSensor;
            }
            else if (payload[0] == 0x81)
            {
                this.Source = GpioSource.LightSensor;
            }
            else
            {
                this.Source = GpioSource.Pin;
                this.Pin = (byte) (payload[0] + 1);
            }

            // Byte 1 is cast straight to GpiDirection without a range check.
            this.Direction = (GpiDirection) payload[1];
        }

        public GpioSource Source { get; }
        
        public byte? Pin { get; }
        
        public GpiDirection Direction { get; }
    }
}
