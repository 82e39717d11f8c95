/*
 * Decodes the reader's reply to an enable-RoSpec request. It parses the body parameters from the
 * inherited Cursor, then picks out the mandatory status and the custom extensions.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class EnableRoSpecResponseMessage : LlrpResponseMessage
    {
        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.EnableRospecResponse; }

        public EnableRoSpecResponseMessage(VersionEnum version, uint messageId, LlrpListBool messageValue) : base(version, messageId)
        {
            var parameters = Parameters.LlrpParameter.ParseLlrpParameters(messageValue, ref Cursor);

            // A reply with no LlrpStatusParameter makes First throw. When several are present,
            // only the first is kept.
            LlrpStatus = parameters.First(p => p is LlrpStatusParameter) as LlrpStatusParameter;
            CustomExtensionPointList = parameters.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
        }
    }
}
