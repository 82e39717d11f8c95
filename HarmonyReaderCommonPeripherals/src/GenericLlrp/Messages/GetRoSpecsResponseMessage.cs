using System.Buffers.Binary;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

// 11.1.9 GET_ROSPECS
// Reports the control and status of RO_Specs. Results in a GET_ROSPECS.Response.

/// <summary>
///     <inheritdoc />
///     7.1.32 GET_ROSPECS.Response
///     Provides a list of RO_Spec. Shall be empty is no RO_Specs created
///     Parameters 1..N. RO_Spec LLRP Status
/// </summary>
public class GetRoSpecsResponseMessage : LlrpResponseMessage
{
    public override MessageTypeEnum MessageType => MessageTypeEnum.GetRospecsResponse;

    public List<RoSpecParameter> RoSpecs { get; private set; }

    public GetRoSpecsResponseMessage(VersionEnum version, uint messageId, LlrpListBool messageValue) : base(version, messageId)
    {
        // Parses every body parameter from Cursor onward, advancing Cursor past the parsed bytes.
        var parameterList = LlrpParameter.ParseLlrpParameters(messageValue, ref Cursor);

        // First throws when the status parameter is missing, so a reply without status is rejected
        // at construction.
        LlrpStatus = (LlrpStatusParameter)parameterList.First(p => p is LlrpStatusParameter);
        // RoSpecs is empty, not null, when the reader has no RO_Specs, and keeps the order the
        // reader sent them in.
        RoSpecs = parameterList.Where(p => p is RoSpecParameter).Cast<RoSpecParameter>().ToList();
        // Vendor extension parameters are collected but not interpreted here.
        CustomExtensionPointList = parameterList.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
    }
}
