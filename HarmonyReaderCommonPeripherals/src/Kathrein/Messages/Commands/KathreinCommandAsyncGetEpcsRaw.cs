namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Starts the continuous inventory; the tags then arrive as asynchronous reports until the stop command.
/// </summary>
public class KathreinCommandAsyncGetEpcsRaw : KathreinMessage
{
    protected override CommandEnum Command => CommandEnum.CommandAsyncGetEpcsRaw;
}
