/*
 * Parses the reply to a set-reader-config request: it reads the body's parameters, takes the
 * status, and collects custom parameters.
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

    public class SetReaderConfigResponseMessage : LlrpResponseMessage
    {
        public override MessageTypeEnum MessageType => MessageTypeEnum.SetReaderConfigResponse;

        public SetReaderConfigResponseMessage(VersionEnum version, uint messageId, LlrpListBool messageValue)
        : base(version, messageId)
        {
            var parameters = LlrpParameter.ParseLlrpParameters(messageValue, ref Cursor);

            // First throws if the reply carries no status parameter, and the exception propagates
            // out of ParseFromChannel, which logs and rethrows it.
            LlrpStatus = (LlrpStatusParameter)parameters.First(p => p is LlrpStatusParameter);
            // Unlike the notification messages, this leaves an empty list, not null, when no
            // custom parameters are present.
            CustomExtensionPointList = parameters.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
        }
    }
}
