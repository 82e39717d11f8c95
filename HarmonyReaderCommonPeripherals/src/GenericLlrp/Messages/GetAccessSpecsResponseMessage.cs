/*
 * Decodes the reply listing the reader's AccessSpecs. The constructor parses the body once and
 * splits the result by type into the required status, every AccessSpecParameter in arrival order,
 * and the custom extensions.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AccessOperation;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;
using System.Collections.Generic;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Messages
{
    public class GetAccessSpecsResponseMessage : LlrpResponseMessage
    {
        //Miscellaneous
        public override MessageTypeEnum MessageType { get => MessageTypeEnum.GetAccessspecsResponse; }

        /// <summary>
        /// The setter is private, so the list is fixed at construction. It is empty, not null, when
        /// the reader reports no AccessSpecs.
        /// </summary>
        public List<AccessSpecParameter> AccessSpecs { get; private set; }

        public GetAccessSpecsResponseMessage(VersionEnum version, uint messageId, LlrpListBool messageValue) : base(version, messageId)
        {
            var parameters = Parameters.LlrpParameter.ParseLlrpParameters(messageValue, ref Cursor);

            // First throws if the status parameter is missing, so a reply without one never
            // produces an object.
            LlrpStatus = parameters.First(p => p is LlrpStatusParameter) as LlrpStatusParameter;
            // Keeps every AccessSpecParameter rather than only the first, in the order the parser
            // returned them.
            AccessSpecs = parameters.Where(p => p is AccessSpecParameter).Cast<AccessSpecParameter>().ToList();
            CustomExtensionPointList = parameters.Where(p => p is CustomParameter).Cast<CustomParameter>().ToList();
        }
    }
}
