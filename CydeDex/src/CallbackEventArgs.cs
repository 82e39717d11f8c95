using System;
using Newtonsoft.Json.Linq;
namespace CydeDex
{
    /// <summary>
    /// Arguments of a callback: the request payload and its headers.
    /// </summary>
    public class CallbackEventArgs : EventArgs
    {
        public CallbackEventArgs(JObject payload, string[] requestHeader)
        {
            Payload = payload;
            Header = new CallbackHeader(requestHeader);
        }

        public JObject Payload { get; }

        public CallbackHeader Header { get; }
    }

    /// <summary>
    /// requestHeader user properties of the request, and the responseHeader user properties to set on the reply.
    /// </summary>
    public class CallbackHeader
    {
        public CallbackHeader(string[] request)
        {
            Request = request;
        }

        public string[] Request { get; }

        /// <summary>
        /// Null for no response headers.
        /// </summary>
        public string[] Response { get; set; }
    }
}
