/*
 * Automation states valued 0 (Disconnected) to 6 (Operational) by declaration order.
 */
namespace HarmonyCommon.Models.Automation;

public enum AutomationStateEnum
{
    Disconnected,
    WaitingForReset,
    Resetting, 
    EmergencyStopActive, 
    Stopped, 
    Starting, 
    Operational,
}
