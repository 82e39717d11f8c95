/*
 * Outgoing request to stop an RO spec; its body is only the spec id.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    using DataTypes;
    using Enums;
    using Newtonsoft.Json;

    /// <summary>
    /// Has no constructor of its own, so the version and id come from the parameterless base
    /// constructor.
    /// </summary>
    public class StopRoSpecMessage : LlrpMessage
    {
        public override MessageTypeEnum MessageType => MessageTypeEnum.StopRospec;

        public uint RoSpecId { get; set; }

        internal override LlrpListBool GetMessageValue()
        {
            var messageValue = new LlrpListBool();
            messageValue.AppendObject(RoSpecId);
            return messageValue;
        }
    }
}
