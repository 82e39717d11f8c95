namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum AirProtocolEnum : byte
{
    /// <summary>
    /// Same values as ProtocolIdEnum: zero means no protocol is specified.
    /// </summary>
    UnspecifiedAirProtocol,
    EpcGlobalClass1Gen2
}
