namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Reply to enabling an antenna port.
/// </summary>
public class KathreinResponseSetAntenna : KathreinMessage
{
    public KathreinResponseSetAntenna(ResultFlagEnum resultFlag) : base(resultFlag)
    {
    }
}
