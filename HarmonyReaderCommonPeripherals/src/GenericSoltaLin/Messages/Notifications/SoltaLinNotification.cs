/*
 * Common base for notification messages; it only forwards the status byte to SoltaLinMessage.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Notifications
{
    public abstract class SoltaLinNotification : SoltaLinMessage
    {
        public SoltaLinNotification(byte status) : base(status)
        {
        }
    }
}
