/*
 * Two directions: Clockwise is 0, the default, and CounterClockwise is 1.
 */
namespace HarmonyCommon.Models.ReadPoints.Triggers;

public enum AntennaRotationDirection
{
    Clockwise,
    CounterClockwise,
}
