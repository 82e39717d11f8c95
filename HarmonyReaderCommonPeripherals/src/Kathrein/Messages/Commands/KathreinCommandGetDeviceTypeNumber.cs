namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Asks for the device type.
/// </summary>
public class KathreinCommandGetDeviceTypeNumber : KathreinMessage
{
    protected override CommandEnum Command => CommandEnum.CommandGetDeviceTypeNumber;
}
