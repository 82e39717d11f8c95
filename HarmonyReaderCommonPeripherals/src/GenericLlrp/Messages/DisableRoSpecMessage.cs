/*
 * Builds the outgoing request that names one RoSpec to disable. Its body is only the RoSpecId,
 * which GetMessageValue packs into an LlrpListBool.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class DisableRoSpecMessage : LlrpMessage
    {
        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.DisableRospec; }

        //Paramters
        //0/1
        public uint RoSpecId { get; set; }

        /// <summary>
        /// RoSpecId is always appended, because it is the only body field and nothing checks
        /// whether it was set, so an untouched instance sends 0.
        /// </summary>
        internal override LlrpListBool GetMessageValue()
        {
            var result = new LlrpListBool();

            result.AppendObject(RoSpecId);

            return result;
        }
    }
}
