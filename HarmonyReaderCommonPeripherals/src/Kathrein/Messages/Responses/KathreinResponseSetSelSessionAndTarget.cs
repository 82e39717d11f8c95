namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Reply to setting the session and target.
/// </summary>
public class KathreinResponseSetSelSessionAndTarget : KathreinMessage
{
    public KathreinResponseSetSelSessionAndTarget(ResultFlagEnum resultFlag) : base(resultFlag)
    {
    }
}
