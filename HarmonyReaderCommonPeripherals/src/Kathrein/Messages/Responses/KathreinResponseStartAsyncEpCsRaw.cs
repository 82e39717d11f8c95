namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Reply to starting the continuous inventory; the tag reports follow as separate messages.
/// </summary>
public class KathreinResponseStartAsyncEpCsRaw : KathreinMessage
{
    public KathreinResponseStartAsyncEpCsRaw(ResultFlagEnum resultFlag) : base(resultFlag)
    {
    }
}
