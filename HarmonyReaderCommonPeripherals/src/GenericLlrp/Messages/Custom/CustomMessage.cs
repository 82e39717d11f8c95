/*
 * Base for vendor-specific messages: when parsing, it reads the vendor identifier at the shared
 * Cursor after the LlrpMessage base constructor has run, so subclass constructors continue reading
 * after it.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages.Custom;

public class CustomMessage : LlrpMessage
{
    public override MessageTypeEnum MessageType => MessageTypeEnum.CustomMessage;
    public virtual VendorIdentifierEnum VendorId { get; }

    protected CustomMessage()
    {
    }

    public CustomMessage(VersionEnum version, uint messageId, LlrpListBool messageValue) : base(version, messageId)
    {
        // The field width comes from the enum's underlying type; subclasses that override VendorId
        // report their own constant, but this read still advances Cursor past the field.
        VendorId = messageValue.ToObject<VendorIdentifierEnum>(ref Cursor);
    }
}
