/*
 * Numbering starts at 1, so the default value 0 matches no message type.
 */
namespace HarmonyApp.Views;

public enum JavaScriptMessageType
{
    TriggerReadPoint = 1,
    UpdateReaderStatus = 2,
    ChangePeripheralGroupActive = 3,
    StartScanningForAvailablePeripheralGroups = 4,
    ClearCache = 5,
    SyncWorkspaceColors = 6,
    TriggerAuth0Login = 7,
    TriggerAuth0Logout = 8,
    BridgeReady = 9
}
