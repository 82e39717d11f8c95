/*
 * Builds the get-reader-capabilities request. The body is the RequestedData selector followed by
 * the custom extension list.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class GetReaderCapabilitiesMessage : LlrpMessage
    {
        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.GetReaderCapabilities; }

        //Paramters
        public RequestedDataCapabilitiesEnum RequestedData { get; set; }

        /// <summary>
        /// The append order sets the body layout: RequestedData first, then
        /// CustomExtensionPointList. Swapping the two calls would change the encoded message.
        /// </summary>
        internal override LlrpListBool GetMessageValue()
        {
            var result = new LlrpListBool();

            result.AppendObject(RequestedData);
            result.AppendObject(CustomExtensionPointList);

            return result;
        }
    }
}
