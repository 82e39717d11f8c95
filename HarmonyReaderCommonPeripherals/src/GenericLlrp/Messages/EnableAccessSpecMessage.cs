/*
 * Builds the outgoing request that names one AccessSpec to enable. GetMessageValue packs
 * AccessSpecId as the whole body.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class EnableAccessSpecMessage : LlrpMessage
    {
        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.EnableAccessspec; }

        //Paramters
        //0/1
        public uint AccessSpecId { get; set; }

        /// <summary>
        /// The body holds AccessSpecId alone, appended unconditionally, so an unset property goes
        /// out as 0.
        /// </summary>
        internal override LlrpListBool GetMessageValue()
        {
            var result = new LlrpListBool();

            result.AppendObject(AccessSpecId);

            return result;
        }
    }
}
