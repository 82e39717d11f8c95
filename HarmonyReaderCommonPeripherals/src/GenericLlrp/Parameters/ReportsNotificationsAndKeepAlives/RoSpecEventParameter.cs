/*
 * Parses an ROSpec event body of three fixed fields read in order: the event type, the ROSpec ID
 * and the preempting ROSpec ID, with no nested parameters after them.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

using Enums;

using DataTypes;

/// <summary>
/// 16.2.8.2 RoSpecEvent Parameter
/// </summary>
public class RoSpecEventParameter : EventParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.RoSpecEvent;

    public RoSpecEventEventTypeEnum EventType { get; set; }

    public uint RoSpecId { get; set; }

    public uint PreemptingRoSpecId { get; set; }

    public RoSpecEventParameter(LlrpListBool parameterValue)
    {
        // The width of the enum decides where the two 32-bit IDs begin.
        this.EventType = parameterValue.ToObject<RoSpecEventEventTypeEnum>(ref this.Cursor)!;
        this.RoSpecId = parameterValue.ToObject<uint>(ref this.Cursor)!;
        this.PreemptingRoSpecId = parameterValue.ToObject<uint>(ref this.Cursor)!;
    }
}
