/*
 * Outgoing request to start an RO spec; its body is only the spec id.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    using DataTypes;
    using Enums;
    using Newtonsoft.Json;

    /// <summary>
    /// With no constructor declared, instances take SupportedVersion and a random id from the base
    /// constructor.
    /// </summary>
    public class StartRoSpecMessage : LlrpMessage
    {
        public override MessageTypeEnum MessageType => MessageTypeEnum.StartRospec;

        public uint RoSpecId { get; set; }

        internal override LlrpListBool GetMessageValue()
        {
            var messageValue = new LlrpListBool();
            messageValue.AppendObject(RoSpecId);
            return messageValue;
        }
    }
}
