using HarmonyCommon.Models.Automation;

namespace HarmonyCommon.Models.ReadPoints.Metrics
{
    public class AutomationMetrics
    {
        public AutomationStateEnum? State { get; set; }
        public bool? HealthNotOk { get; set; } // Health is a combined bool which covers whether or not the tunnel hatch is open, NTP is out of sync, or the disk space has run out.
        /// <summary>
        /// HealthNotOk sums up this flag together with other health checks.
        /// </summary>
        public bool? TunnelHatchClosed { get; set; }
        public bool? BufferContainerWait { get; set; }
        public bool? ForwardLaneFull { get; set; }
        public bool? ExitLaneFull { get; set; }
    }
}
