/*
 * Abstract base that lets UTC and uptime timestamps share one type.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.General;

/// <summary>
/// 13.2.2.3 Timestamp
/// </summary>
public abstract class TimestampParameter : TlvParameter
{
    protected TimestampParameter()
    {
    }
}
