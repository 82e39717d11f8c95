namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Reply to stopping the continuous inventory.
/// </summary>
public class KathreinResponseStopCommand : KathreinMessage
{
    public KathreinResponseStopCommand(ResultFlagEnum resultFlag) : base(resultFlag)
    {
    }
}
