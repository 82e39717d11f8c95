using System.Threading.Channels;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Metrics;

namespace HarmonyReaderCommon.Interfaces;

/// <summary>
/// The connection to the Harmony cloud: it receives metrics and observations through the channel
/// writers and the reader's capabilities and firmware version.
/// </summary>
public interface IBackendInterface
{
    public bool IsConnected { get; }
    public string HostName { get; }
    public List<string> IpAddresses { get; }
    public string ConnectionId { get; }
    public DateTime ConnectedSince { get; }
    public ChannelWriter<ReadPointMetrics> MetricsChannelWriter { get; }
    public ChannelWriter<List<ReadPointObservation>> ObservationChannelWriter { get; }
    public ReaderCapabilities Capabilities { get; set; }
    public string ReaderFirmwareVersion { get; set; }
    public event Action OnConnected;
    public event Action OnDisconnected;
}
