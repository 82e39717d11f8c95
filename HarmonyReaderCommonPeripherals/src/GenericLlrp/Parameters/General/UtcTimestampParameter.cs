/*
 * Converts an LLRP UTC timestamp between its wire form, a count of microseconds since the Unix
 * epoch, and a UTC DateTime, in both directions.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.General;

/// <summary>
/// 13.2.2.3.1 Utc Timestamp
/// </summary>
public class UtcTimestampParameter : TimestampParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.UtcTimestamp;

    /// <summary>
    /// Utc timestamp in microseconds
    /// </summary>
    public DateTime UtcTimeStamp { get; set; }

    public UtcTimestampParameter(LlrpListBool parameterValue)
    {
        // The wire value is microseconds since the Unix epoch.
        var microseconds = parameterValue.ToLong(ref Cursor);
        // There are ten ticks per microsecond, so 1,000,000 microseconds on the wire becomes
        // 10,000,000 ticks past the epoch, one second after it.
        UtcTimeStamp = new DateTime(microseconds * TimeSpan.TicksPerMicrosecond + DateTime.UnixEpoch.Ticks, DateTimeKind.Utc);
    }

    internal override LlrpListBool GetParameterValue()
    {
        var parameters = new LlrpListBool();
        // Integer division drops any sub-microsecond ticks, so a round trip keeps only whole
        // microseconds.
        var microseconds = (UtcTimeStamp.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMicrosecond;
        parameters.AppendObject(microseconds);
        return parameters;
    }
}
