namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;


using Enums;

using Custom;

using DataTypes;

/// <summary>
/// 16.2.8.3 ReportBufferLevelWarningEvent Parameter
/// </summary>
public class ReportBufferLevelWarningEventParameter : EventParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.ReportBufferLevelWarningEvent;

    public uint ReportBufferPercentageFull { get; set; }

    /// <summary>
    /// The event body is a single 8-bit value, read from the cursor's current position.
    /// </summary>
    public ReportBufferLevelWarningEventParameter(LlrpListBool parameterValue)
    {
        // The value is kept as sent, with no check that it lies between 0 and 100.
        this.ReportBufferPercentageFull = parameterValue.ToObject<byte>(ref this.Cursor)!;
    }
}
