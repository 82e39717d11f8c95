namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Reply to setting the power of a port.
/// </summary>
public class KathreinResponseSetPortPower : KathreinMessage
{
    public KathreinResponseSetPortPower(ResultFlagEnum resultFlag) : base(resultFlag)
    {
    }
}
