/*
 * Decodes the reader's reply to a disable-RoSpec request. The constructor parses every parameter
 * in the body from the inherited Cursor, then keeps the required status parameter and any custom
 * extensions.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class DisableRoSpecResponseMessage : LlrpResponseMessage
    {
        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.DisableRospecResponse; }

        public DisableRoSpecResponseMessage(VersionEnum version, uint messageId, LlrpListBool messageValue) : base(version, messageId)
        {
            var parameters = Parameters.LlrpParameter.ParseLlrpParameters(messageValue, ref Cursor);

            // First throws InvalidOperationException when the reply has no LlrpStatusParameter, so
            // a reply without a status fails construction rather than leaving LlrpStatus null.
            LlrpStatus = parameters.First(p => p is LlrpStatusParameter) as LlrpStatusParameter;
            CustomExtensionPointList = parameters.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
        }
    }
}
