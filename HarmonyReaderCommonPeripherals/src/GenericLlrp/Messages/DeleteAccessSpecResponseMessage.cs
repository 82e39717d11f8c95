/*
 * Decodes the reader's reply to a delete-AccessSpec request. The constructor parses nested
 * parameters starting at the inherited Cursor and requires a status parameter, because First
 * throws otherwise. It then collects the custom parameters into a list, which is empty when there
 * are none. Parameters of any other type are discarded.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;

/// <summary>
///     Response from invoking a DeleteAccessSpecMessage
/// </summary>
public class DeleteAccessSpecResponseMessage : LlrpResponseMessage
{
    /// <summary>
    /// Reply code, distinct from the DeleteAccessspec request code.
    /// </summary>
    public override MessageTypeEnum MessageType
    {
        get { return MessageTypeEnum.DeleteAccessspecResponse; }
    }

    /// <inheritdoc />
    public DeleteAccessSpecResponseMessage(VersionEnum version, uint messageId,
        LlrpListBool messageValue) : base(version, messageId)
    {
        // Parse message value
        var parameters = ParseLlrpParameters(messageValue, ref Cursor);

        // Status
        LlrpStatus = (LlrpStatusParameter) parameters.First(p => p is LlrpStatusParameter);

        // Custom Extension Points
        CustomExtensionPointList = parameters.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
    }
}
