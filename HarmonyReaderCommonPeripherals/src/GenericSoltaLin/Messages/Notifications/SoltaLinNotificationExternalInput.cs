/*
 * Represents the external-input notification; the payload is accepted but not read, so only the
 * status byte and command code are kept.
 */
using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Notifications
{
    public class SoltaLinNotificationExternalInput : SoltaLinNotification
    {
        public SoltaLinNotificationExternalInput(byte status, List<byte> payload) : base(status)
        {
        }

        protected override CommandEnum Command => CommandEnum.NotExternalIn;
    }
}
