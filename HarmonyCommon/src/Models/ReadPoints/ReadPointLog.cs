using Serilog.Events;

namespace HarmonyCommon.Models.ReadPoints
{
    /// <summary>
    /// Class representing a ReadPoint log, which will often be transmitted with the eventual goal of SignalR or ultimately a database.
    /// </summary>
    public class ReadPointLog : ReadPointItem
    {
        /// <summary>
        /// The same as the exception or message displayed in the SDK or Client.
        /// You will most likely want to catch exceptions from the SDK and do something with the error.
        /// The Client currently shows these errors on screen, catching those and performing some other action in the SDK would generally be more useful.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The log level of the message. Primarily used to filter out low-level logs in production contexts.
        /// </summary>
        public LogEventLevel Level { get; set; }
    }
}
