namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    /// <summary>
    /// These are sent as-is, and Message is carried as a string.
    /// </summary>
    public class RfidAuthenticateParameters
    {
        /*
         * Main operation. A temporary state has two possible behaviors:
            The tag in the temporary state responds normally to all additional Authenticate commands. In this case the Request_ReplyLen field is ignored.
            The tag in the temporary state is expecting a non-authenticate command, - when the non-authenticate command is received the tag moves back to Thru state. In this case the Request_ReplyLen field indicates to the tag what is the expected reply length to this operation.
         */
        // Note that the Request vs Reply distinction here is made on the client side - in SGTIN/TagData the below are listed as "SendResponse" and "IncludeReplyLength" respectively.
        public RfidAuthenticateSendResponseEnum SendResponse { get; set; }
        /// <summary>
        /// Decides whether the reply length is sent to the tag, as described above.
        /// </summary>
        public bool IncludeReplyLength { get; set; }
        public byte CryptoSuite { get; set; }
        public string Message { get; set; }
    }
}
