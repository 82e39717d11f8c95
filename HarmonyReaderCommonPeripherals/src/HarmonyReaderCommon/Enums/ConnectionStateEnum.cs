namespace HarmonyReaderCommon.Enums;

/// <summary>
/// Disconnected comes first so that a new peripheral's default state means not connected.
/// </summary>
public enum ConnectionStateEnum
{
    Disconnected,
    Connecting,
    Connected,
}
