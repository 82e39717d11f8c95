namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Stops the continuous inventory.
/// </summary>
public class KathreinCommandAsyncStopCommand : KathreinMessage
{
    protected override CommandEnum Command => CommandEnum.CommandAsyncStopCommand;
}
