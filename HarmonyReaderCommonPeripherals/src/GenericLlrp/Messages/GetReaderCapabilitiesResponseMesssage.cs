/*
 * Decodes the reader-capabilities reply. The constructor parses every body parameter once, then
 * selects by type: a mandatory status, up to four capability blocks (general device, LLRP,
 * regulatory, air protocol) and any custom extensions. The capability properties are get-only, so
 * they are assigned only here.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class GetReaderCapabilitiesResponseMesssage : LlrpResponseMessage
    {
        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.GetReaderCapabilitiesResponse; }

        /// <summary>
        /// This property and the three after it are optional. Each is null when the reader omits
        /// that block, for example when RequestedData asked for only one kind of capability.
        /// </summary>
        public GeneralDeviceCapabilitiesParameter GeneralDeviceCapabilities { get; }
        public LlrpCapabilitiesParameter LlrpCapabilities { get; }
        public RegulatoryCapabilitiesParameter RegulatoryCapabilities { get; }
        public AirProtocolLlrpCapabilitiesParameter AirProtocolLlrpCapabilities { get; }

        public GetReaderCapabilitiesResponseMesssage(VersionEnum version, uint messageId, LlrpListBool messageValue) : base(version, messageId)
        {
            var parameters = Parameters.LlrpParameter.ParseLlrpParameters(messageValue, ref Cursor);

            // The status is the only required parameter, so First throws when it is missing, while
            // the capability lookups below use FirstOrDefault.
            LlrpStatus = parameters.First(p => p is LlrpStatusParameter) as LlrpStatusParameter;
            // When the same capability type appears more than once, only the first instance is
            // kept and the rest are dropped.
            GeneralDeviceCapabilities = parameters.FirstOrDefault(p => p is GeneralDeviceCapabilitiesParameter) as GeneralDeviceCapabilitiesParameter;
            LlrpCapabilities = parameters.FirstOrDefault(p => p is LlrpCapabilitiesParameter) as LlrpCapabilitiesParameter;
            RegulatoryCapabilities = parameters.FirstOrDefault(p => p is RegulatoryCapabilitiesParameter) as RegulatoryCapabilitiesParameter;
            AirProtocolLlrpCapabilities = parameters.FirstOrDefault(p => p is AirProtocolLlrpCapabilitiesParameter) as AirProtocolLlrpCapabilitiesParameter;
            CustomExtensionPointList = parameters.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
        }
    }
}
