using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.General;

/// <summary>
/// 13.2.2.3.2 Uptime
/// </summary>
public class UptimeParameter : TimestampParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.Uptime;

    /// <summary>
    /// Unsigned count of microseconds since the reader was last
    /// powered up or reset.
    /// </summary>
    public ulong Microseconds { get; set; }

    /// <summary>
    /// Encodes the microsecond count as a single 64-bit value.
    /// </summary>
    internal override LlrpListBool GetParameterValue()
    {
        var parameters = new LlrpListBool();
        parameters.AppendObject(Microseconds);
        return parameters;
    }
}
