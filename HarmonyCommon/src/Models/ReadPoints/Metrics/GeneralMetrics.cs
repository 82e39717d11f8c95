using System;
using System.Collections.Generic;
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyCommon.Models.ReadPoints.Metrics
{
    public class GeneralMetrics
    {
        /// <summary>
        /// CPU usage percent, rounded and represented as a number from 0 to 100.
        /// </summary>
        public double? CpuUsage { get; set; }
        /// <summary>
        /// Bytes of host memory used by the ReadPoint SDK
        /// </summary>
        public long? MemoryUsage { get; set; }
        /// <summary>
        /// Bytes free on the host's disk
        /// </summary>
        public long? DiskFreeSpace { get; set; }

        // Network
        /// <summary>
        /// Name of the platform host machine (i.e. the ReadPoint appliance)
        /// </summary>
        public string HostName { get; set; }
        /// <summary>
        /// Local IP addresses of the platform host machine
        /// </summary>
        public List<string> LocalIpAddresses { get; set; } // Not really used until multiple NICs is a thing
        /// <summary>
        /// How long the ReadPoint SDK has been running for
        /// </summary>
        public TimeSpan? ClientUptime { get; set; }
        /// <summary>
        /// How long the SignalR connection between ReadPoint and Platform has been open for
        /// </summary>
        public TimeSpan? ConnectionUptime { get; set; }
        /// <summary>
        /// SignalR connection ID
        /// </summary>
        public string ConnectionId { get; set; }
        /// <summary>
        /// These values describe NTP synchronisation and the latency figures that come with it.
        /// </summary>
        public List<string> NtpServers { get; set; }
        public bool? NtpSynchronised { get; set; }
        /// <summary>
        /// The unit for these latency values is not stated.
        /// </summary>
        public double? MinLatency { get; set; }
        public double? MaxLatency { get; set; }
        public double? MeanLatency { get; set; }
        public double? MedianLatency { get; set; }

        // Garbage collection memory statistics
        // PLEASE NOTE: Most SDK dev machines are 32-bit so the c# default int seems to be implicitly 32-bit on some platforms
        // Be sure to use "long" types for these variables
        public long? GcTotalMemory { get; set; }
        /// <summary>
        /// The names follow the System.Diagnostics.Process memory counters, which are 64-bit values
        /// in bytes.
        /// </summary>
        public long? WorkingSet64 { get; set; }
        public long? PrivateMemorySize64 { get; set; }
        public long? VirtualMemorySize64 { get; set; }
    }
}
