/*
 * Builds the outgoing request that names one RoSpec to enable. Its body is only RoSpecId, packed
 * by GetMessageValue into an LlrpListBool.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class EnableRoSpecMessage : LlrpMessage
    {
        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.EnableRospec; }

        //Paramters
        //0/1
        public uint RoSpecId { get; set; }

        /// <summary>
        /// Only one field is written, with no presence check, so a caller that never sets RoSpecId
        /// sends 0.
        /// </summary>
        internal override LlrpListBool GetMessageValue()
        {
            var result = new LlrpListBool();

            result.AppendObject(RoSpecId);

            return result;
        }
    }
}
