namespace HarmonyCommon.Models.ReadPoints
{
    /// <summary>
    /// Used so that the Platform or SDK can keep track of whether there are other instances screens open.
    /// Primarily used to prevent two instances of the application GUI opening at once.
    /// </summary>
    public class ReadPointApplicationScreenOpen : ReadPointItem
    {
        /// <summary>
        /// The type of application screen open on the ReadPoint, eg Monitoring Application.
        /// </summary>
        public ReadPointApplicationScreenType? Type { get; set; }

        /// <summary>
        /// The SignalR ConnectionId of the Client connecting to the Platform
        /// </summary>
        public string ConnectionId { get; set; }

        /// <summary>
        /// The name of the Machine on which the Platform Client is running. This can be useful
        /// in some cases for support issues, or tracking/managing Clients.
        /// </summary>
        public string ServerMachineName { get; set; } // The machine name the server is running on

        /// <summary>
        /// The username/account ID of the user currently using the application screen on a ReadPoint.
        /// This can be useful for support issues, or tracking/managing Clients.
        /// </summary>
        /// <remarks>
        /// This is not used for any authentication purposes.
        /// </remarks>
        public string UserDescription { get; set; }
    }
}
