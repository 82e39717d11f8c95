namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Reply with the power of a port (port byte, tenths of a dBm as i16); nothing reads the value.
/// </summary>
public class KathreinResponseGetPortPower : KathreinMessage
{
    public KathreinResponseGetPortPower(ResultFlagEnum resultFlag) : base(resultFlag)
    {
    }
}
