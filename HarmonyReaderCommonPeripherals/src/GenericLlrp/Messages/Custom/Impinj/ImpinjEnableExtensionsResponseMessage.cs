/*
 * Impinj enable-extensions response, parsed from received bits through the ImpinjMessage and
 * CustomMessage constructors, which read the vendor identifier and then the subtype; it reports a
 * fixed SubType and adds no fields of its own.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages.Custom.Impinj;

public class ImpinjEnableExtensionsResponseMessage : ImpinjMessage
{
    public override ImpinjMessageSubTypeEnum SubType => ImpinjMessageSubTypeEnum.ImpinjEnableExtensionsResponse;

    public ImpinjEnableExtensionsResponseMessage(VersionEnum version, uint messageId, LlrpListBool messageValue) :
        base(version, messageId, messageValue)
    {
    }
}
