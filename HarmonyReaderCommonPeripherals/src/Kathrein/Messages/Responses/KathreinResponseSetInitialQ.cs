namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Reply to setting the initial Q.
/// </summary>
public class KathreinResponseSetInitialQ : KathreinMessage
{
    public KathreinResponseSetInitialQ(ResultFlagEnum resultFlag) : base(resultFlag)
    {
    }
}
