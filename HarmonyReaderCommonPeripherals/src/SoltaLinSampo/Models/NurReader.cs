/*
 * Default settings for one reader entry in the service configuration sent on first boot; values go
 * out as the defaults below unless changed. The strings "null" are literal text, not null
 * references.
 */
using System.Text.Json.Serialization;

namespace HarmonyReaderCommon.Peripherals.SoltaLinSampo.Models
{
    public class NurReader
    {
        public string Name { get; set; } = "/dev/nurModule";

        public int ReaderPort { get; set; }

        public int ReaderConnectionType { get; set; }

        /// <summary>
        /// Port kept as text, unlike ReaderPort.
        /// </summary>
        public string ClientPort { get; set; } = "4333";

        public string HostAddress { get; set; } = "";

        public string ReaderIpAddress { get; set; } = "null";

        public string Mac { get; set; } = "null";

        public int ReaderEnabled { get; set; } = 1;

        public int DisconnectFirstTick { get; set; } = 1;

        public int AllowOverrideType { get; set; } = 1;

        public int UseHeartbeatTimeout { get; set; }

        public int HeartBeatTimeout { get; set; } = 9999;

        public NurReaderSettings ReaderSettings { get; set; } = new();
    }
}
