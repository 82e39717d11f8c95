/*
 * Encodes and decodes an AccessSpec: fixed fields (spec id, antenna, protocol, state, RoSpec id)
 * followed by the nested stop trigger, command, optional report spec and custom parameters. The
 * parsing constructor reads the fixed fields with a shared Cursor in exactly the order
 * GetParameterValue writes them. Changing the order on one side requires the same change on the
 * other.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AccessOperation;

public class AccessSpecParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.AccessSpec;
    
    public uint AccessSpecId { get; set; }

    public ushort AntennaId { get; set; }

    public ProtocolIdEnum ProtocolId { get; set; }

    public bool CurrentState { get; set; }

    public uint RoSpecId { get; set; }

    public AccessSpecStopTriggerParameter AccessSpecStopTrigger { get; set; }

    public AccessCommandParameter AccessCommandOperation { get; set; }

    public AccessReportSpecParameter AccessReportSpec { get; set; }

    public List<CustomParameter> CustomExtensionPointList { get; set; }

    public AccessSpecParameter()
    {
    }

    public AccessSpecParameter(LlrpListBool parameterValue)
    {
        // Each ToObject call reads at Cursor and advances it, so these reads must stay in wire
        // order.
        AccessSpecId = parameterValue.ToObject<uint>(ref Cursor);
        AntennaId = parameterValue.ToObject<ushort>(ref Cursor);
        ProtocolId = parameterValue.ToObject<ProtocolIdEnum>(ref Cursor);
        CurrentState = parameterValue.ToObject<bool>(ref Cursor);
        // Skips the 7 reserved bits that GetParameterValue writes after CurrentState. Without this
        // skip, RoSpecId would be read from the wrong position.
        Cursor += 7;
        RoSpecId = parameterValue.ToObject<uint>(ref Cursor);
        
        // Everything after RoSpecId is a sequence of nested parameters, picked out below by type
        // rather than by position.
        var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
        
        // Stop trigger and command are each required; First throws when either of them is missing.
        // The report spec is optional and is left null when absent.
        AccessSpecStopTrigger = (AccessSpecStopTriggerParameter)parameters.First(p => p is AccessSpecStopTriggerParameter);
        AccessCommandOperation = (AccessCommandParameter)parameters.First(p => p is AccessCommandParameter);
        AccessReportSpec = (AccessReportSpecParameter)parameters.FirstOrDefault(p => p is AccessReportSpecParameter);
        // With no custom parameters present, this gives an empty list, not null.
        CustomExtensionPointList = parameters.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
    }

    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AppendObject(AccessSpecId);
        parameterValue.AppendObject(AntennaId);
        parameterValue.AppendObject(ProtocolId);
        parameterValue.AppendObject(CurrentState);
        // Reserved padding after CurrentState, matched by the Cursor += 7 skip when parsing.
        parameterValue.AppendReservedBits(7);
        parameterValue.AppendObject(RoSpecId);
        // Nested parameters follow the fixed fields. Their order here sets the wire layout, while
        // parsing locates them by type.
        parameterValue.AppendObject(AccessSpecStopTrigger);
        parameterValue.AppendObject(AccessCommandOperation);
        parameterValue.AppendObject(AccessReportSpec);
        parameterValue.AppendObject<CustomParameter>(CustomExtensionPointList);
        return parameterValue;
    }
}
