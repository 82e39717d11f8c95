/*
 * Parses the reply to a start-RO-spec request: it reads the body's parameters, takes the status,
 * and collects custom parameters.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    using System.Linq;
    using DataTypes;
    using Enums;
    using Newtonsoft.Json;
    using Parameters;
    using Parameters.Custom;
    using Parameters.Errors;

    public class StartRoSpecResponseMessage : LlrpResponseMessage
    {
        public override MessageTypeEnum MessageType => MessageTypeEnum.StartRospecResponse;

        public StartRoSpecResponseMessage(VersionEnum version, uint messageId, LlrpListBool messageValue)
        : base(version, messageId)
        {
            var parameters = LlrpParameter.ParseLlrpParameters(messageValue, ref Cursor);

            // A reply without a status parameter makes First throw, which fails the whole parse in
            // ParseFromChannel.
            LlrpStatus = (LlrpStatusParameter)parameters.First(p => p is LlrpStatusParameter);
            // Always assigns a list, empty when the reply has no custom parameters.
            CustomExtensionPointList = parameters.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
        }
    }
}
