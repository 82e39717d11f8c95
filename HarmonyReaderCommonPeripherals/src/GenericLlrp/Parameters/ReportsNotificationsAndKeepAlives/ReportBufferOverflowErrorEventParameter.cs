/*
 * Represents the report buffer overflow event, whose body carries no fields, so the constructor
 * reads nothing and leaves the cursor where it was.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

using Enums;

using DataTypes;

/// <summary>
/// 16.2.8.4 ReportBufferOverflowErrorEvent Parameter
/// </summary>
public class ReportBufferOverflowErrorEventParameter : EventParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.ReportBufferOverflowErrorEvent;

    public ReportBufferOverflowErrorEventParameter(LlrpListBool parameterValue)
    {

    }
}
