/*
 * Defines a notification for its own command code; the constructor forwards only the status to the
 * base notification.
 */
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Notifications;

public class SoltaLinNotificationWelbetoInternalIgnore(byte status, List<byte> payload) : SoltaLinNotification(status)
{
    protected override CommandEnum Command => CommandEnum.NotWelbetoInternalIgnore;
}
