/*
 * Base for Impinj custom messages. Parsing runs LlrpMessage, then CustomMessage for the vendor
 * identifier, then reads the subtype here, each step advancing the shared Cursor. GetMessageValue
 * writes the vendor identifier and then the subtype in that same order, and subclasses append
 * their own fields after it.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages.Custom.Impinj;

public class ImpinjMessage : CustomMessage
{
    public override VendorIdentifierEnum VendorId => VendorIdentifierEnum.Impinj;
    public virtual ImpinjMessageSubTypeEnum SubType { get; }
    public List<ImpinjCustomParameter>? ImpinjCustomParameterList { get; set; }

    public ImpinjMessage()
    {
    }

    public ImpinjMessage(VersionEnum version, uint messageId, LlrpListBool messageValue) : base(version, messageId,
        messageValue)
    {
        // This sets this class's backing value; subclasses that override SubType return their
        // constant, but the read still moves Cursor past the subtype.
        SubType = messageValue.ToObject<ImpinjMessageSubTypeEnum>(ref Cursor);
    }

    internal override LlrpListBool GetMessageValue()
    {
        var llrpListBool = new LlrpListBool();
        // Enums go through FromObject as their underlying integer at its default width, the same
        // width the constructors read.
        llrpListBool.AppendObject(VendorId);
        llrpListBool.AppendObject(SubType);
        return llrpListBool;
    }
}
