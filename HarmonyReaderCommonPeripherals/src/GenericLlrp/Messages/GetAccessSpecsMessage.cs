/*
 * Outgoing get-AccessSpecs request whose body comes from the LlrpMessage base, since it declares
 * no parameters.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class GetAccessSpecsMessage : LlrpMessage
    {
        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.GetAccessspecs; }
    }
}
