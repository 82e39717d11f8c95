/*
 * Decodes the reader's reply to an enable-AccessSpec request. It parses all body parameters,
 * requires one status parameter, and collects any custom extensions the reader added.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class EnableAccessSpecResponseMessage : LlrpResponseMessage
    {
        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.EnableAccessspecResponse; }

        public EnableAccessSpecResponseMessage(VersionEnum version, uint messageId, LlrpListBool messageValue) : base(version, messageId)
        {
            // The base constructor has already run by this point, and Cursor is passed by ref so
            // the parser can move the shared read position as it consumes parameters.
            var parameters = Parameters.LlrpParameter.ParseLlrpParameters(messageValue, ref Cursor);

            LlrpStatus = parameters.First(p => p is LlrpStatusParameter) as LlrpStatusParameter;
            // Any parameter that is neither status nor custom is parsed and then dropped. With no
            // custom parameters the list is empty, not null.
            CustomExtensionPointList = parameters.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
        }
    }
}
