namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Reply to setting the extended result flags.
/// </summary>
public class KathreinResponseSetExtendedResultFlag : KathreinMessage
{
    public KathreinResponseSetExtendedResultFlag(ResultFlagEnum resultFlag) : base(resultFlag)
    {
    }
}
