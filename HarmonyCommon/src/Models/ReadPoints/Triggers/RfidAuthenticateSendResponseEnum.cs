namespace HarmonyCommon.Models.ReadPoints.Triggers;

/// <summary>
/// When configuring an RFID access operation, there are two types:
/// - One which starts a new secure channel between the reader and the tag and returns a reply for storing in the read point state
/// - One which communicates using the previously stored secure channel and sends the result to the server (could be read/write/lock/unlock/etc.)
/// </summary>
public enum RfidAuthenticateSendResponseEnum
{
    /// <summary>
    /// Store starts a secure channel and keeps the reply in read point state; Send uses that stored
    /// channel and forwards the result to the server, so Send depends on an earlier Store.
    /// </summary>
    Store,
    Send,
}
