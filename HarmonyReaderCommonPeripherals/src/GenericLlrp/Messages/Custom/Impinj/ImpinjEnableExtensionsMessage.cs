/*
 * Impinj enable-extensions request. The parameterless constructor builds one to send, and
 * GetMessageValue serializes the vendor identifier and subtype, then 32 zero reserved bits, then
 * any custom parameters. The parsing constructor reads only what ImpinjMessage reads.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages.Custom.Impinj;

public class ImpinjEnableExtensionsMessage : ImpinjMessage
{
    public override ImpinjMessageSubTypeEnum SubType => ImpinjMessageSubTypeEnum.ImpinjEnableExtensions;

    public ImpinjEnableExtensionsMessage()
    {
    }


    public ImpinjEnableExtensionsMessage(VersionEnum version, uint messageId, LlrpListBool messageValue) : base(version,
        messageId, messageValue)
    {
    }

    internal override LlrpListBool GetMessageValue()
    {
        var llrpListBool = new LlrpListBool();
        llrpListBool.AddRange(base.GetMessageValue());
        llrpListBool.AppendReservedBits(32);
        // Each parameter is appended in list order; a null list adds no bits.
        llrpListBool.AppendObject(ImpinjCustomParameterList);
        return llrpListBool;
    }
}
