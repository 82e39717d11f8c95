namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Asks which antenna ports have an antenna connected.
/// </summary>
public class KathreinCommandGetAntennaList : KathreinMessage
{
    protected override CommandEnum Command => CommandEnum.CommandGetAntennaList;
}
