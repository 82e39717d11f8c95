namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Asks for the serial number.
/// </summary>
public class KathreinCommandGetDeviceSerialNumber : KathreinMessage
{
    protected override CommandEnum Command => CommandEnum.CommandGetDeviceSerialNumber;
}
