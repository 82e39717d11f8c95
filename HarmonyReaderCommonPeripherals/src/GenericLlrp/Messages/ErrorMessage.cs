/*
 * Decodes an error message from the reader. Unlike the response classes, it derives from
 * LlrpMessage and declares its own LlrpStatus. It also tolerates a missing status instead of
 * rejecting the message.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class ErrorMessage : LlrpMessage
    {
        /// <summary>
        /// Declared here because LlrpMessage, unlike LlrpResponseMessage, is not used elsewhere in
        /// these files with an LlrpStatus member.
        /// </summary>
        public LlrpStatusParameter LlrpStatus { get; set; }

        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.ErrorMessage; }

        public ErrorMessage(VersionEnum version, uint messageId, LlrpListBool messageValue) : base(version, messageId)
        {
            var parameters = Parameters.LlrpParameter.ParseLlrpParameters(messageValue, ref Cursor);

            // FirstOrDefault leaves LlrpStatus null when no status parameter arrives, so callers
            // must check for null before reading it.
            LlrpStatus = parameters.FirstOrDefault(p => p is LlrpStatusParameter) as LlrpStatusParameter;
            CustomExtensionPointList = parameters.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
        }
    }
}
