/*
 * Builds the get-reader-config request. GetMessageValue writes four selector fields (antenna,
 * requested data, GPI port, GPO port) and then the custom extension list.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class GetReaderConfigMessage : LlrpMessage
    {
        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.GetReaderConfig; }

        //Paramters
        //0/1
        public ushort AntennaId { get; set; }
        //0/1
        public RequestedDataConfigEnum RequestedData { get; set; }
        //0/1
        public ushort GpiPortNum { get; set; }
        //0/1
        public ushort GpoPortNum { get; set; }

        /// <summary>
        /// The four fields are appended in a fixed order, AntennaId, RequestedData, GpiPortNum,
        /// GpoPortNum, followed by CustomExtensionPointList, and each is written whether or not it
        /// was set. Reordering these calls changes the body layout.
        /// </summary>
        internal override LlrpListBool GetMessageValue()
        {
            var result = new LlrpListBool();

            result.AppendObject(AntennaId);
            result.AppendObject(RequestedData);
            result.AppendObject(GpiPortNum);
            result.AppendObject(GpoPortNum);
            result.AppendObject(CustomExtensionPointList);

            return result;
        }
    }
}
