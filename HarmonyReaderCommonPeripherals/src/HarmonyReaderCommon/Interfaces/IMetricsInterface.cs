/*
 * Exposes a channel writer that accepts observation metrics, plus settable RFID metrics, a list of
 * NTP servers and a nullable NTP synchronisation flag.
 */
using System.Threading.Channels;
using HarmonyCommon.Models.ReadPoints.Metrics;
using HarmonyReaderCommon.Models;

namespace HarmonyReaderCommon.Interfaces;

public interface IMetricsInterface
{
    public ChannelWriter<ObservationMetric> ObservationMetricChannelWriter { get; }
    public RfidMetrics RfidMetrics { get; set; }
    public bool? NtpSynchronised { get; set; }
    public List<string> NtpServers { get; set; }
}
