namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Reply to setting the NTP server.
/// </summary>
public class KathreinResponseSetNetworkInformation : KathreinMessage
{
    public KathreinResponseSetNetworkInformation(ResultFlagEnum resultFlag) : base(resultFlag)
    {
    }
}
