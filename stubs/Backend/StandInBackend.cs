// Stand-in for the Harmony cloud backend connection (IBackendInterface): the server that pushes
// settings and triggers to the reader and receives its actions, metrics and observations. Here it
// "connects" when Run starts and prints everything it receives as JSON lines.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Channels;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Metrics;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Interfaces;
using Newtonsoft.Json;

namespace Backend;

public class StandInBackend : IBackendInterface
{
    private readonly ISettingsInterface settings;
    private readonly ITriggerProcessorInterface triggerProcessor;
    private readonly TextWriter output;
    private readonly Channel<ReadPointMetrics> metricsChannel = Channel.CreateUnbounded<ReadPointMetrics>();
    private readonly Channel<List<ReadPointObservation>> observationChannel =
        Channel.CreateUnbounded<List<ReadPointObservation>>();

    public bool IsConnected { get; private set; }
    public string HostName { get; } = Dns.GetHostName();
    public List<string> IpAddresses { get; } = NetworkInterface.GetAllNetworkInterfaces()
        .SelectMany(n => n.GetIPProperties().UnicastAddresses)
        .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
        .Select(a => a.Address.ToString()).ToList();
    public string ConnectionId { get; } = Guid.NewGuid().ToString();
    public DateTime ConnectedSince { get; private set; }
    public ChannelWriter<ReadPointMetrics> MetricsChannelWriter => metricsChannel.Writer;
    public ChannelWriter<List<ReadPointObservation>> ObservationChannelWriter => observationChannel.Writer;
    public ReaderCapabilities Capabilities { get; set; }
    public string ReaderFirmwareVersion { get; set; }
    public event Action OnConnected;
    public event Action OnDisconnected;

    /// <summary>Raised for every metrics record received (after it is printed).</summary>
    public event Action<ReadPointMetrics> MetricsReceived;

    /// <summary>Raised for every batch of observations received (after it is printed).</summary>
    public event Action<List<ReadPointObservation>> ObservationsReceived;

    public StandInBackend(ISettingsInterface settings, ITriggerProcessorInterface triggerProcessor,
        IActionProcessorInterface actionProcessor, TextWriter? output = null)
    {
        this.settings = settings;
        this.triggerProcessor = triggerProcessor;
        this.output = output ?? Console.Out;
        actionProcessor.OnAction += action => Print("action", action);
    }

    /// <summary>
    /// Connects, pushes the current settings as the server does on connect, and then receives
    /// metrics and observations until the token is cancelled.
    /// </summary>
    public async Task Run(CancellationToken cancellationToken)
    {
        SetConnected(true);
        settings.Settings = settings.Settings;

        var metricsTask = Receive(metricsChannel.Reader, "metrics", m => MetricsReceived?.Invoke(m), cancellationToken);
        var observationsTask = Receive(observationChannel.Reader, "observations", o => ObservationsReceived?.Invoke(o),
            cancellationToken);
        await Task.WhenAll(metricsTask, observationsTask);

        SetConnected(false);
    }

    private void SetConnected(bool connected)
    {
        ConnectedSince = connected ? DateTime.UtcNow : ConnectedSince;
        IsConnected = connected;
        (connected ? OnConnected : OnDisconnected)?.Invoke();
    }

    public void PushSettings(SettingsRoot settingsRoot) => settings.Settings = settingsRoot;

    public void PushTrigger(ReadPointTrigger trigger) => triggerProcessor.Trigger(trigger);

    /// <summary>
    /// Handles a command line "settings {json}", "trigger {json}" or "backend disconnect|connect" (the connection drops or
    /// comes back); returns false for anything else.
    /// </summary>
    public bool ProcessCommand(string line)
    {
        var parts = line.Split(' ', 2);
        switch (parts[0])
        {
            case "settings" when parts.Length == 2:
                PushSettings(JsonConvert.DeserializeObject<SettingsRoot>(parts[1]));
                return true;
            case "trigger" when parts.Length == 2:
                PushTrigger(JsonConvert.DeserializeObject<ReadPointTrigger>(parts[1]));
                return true;
            case "backend" when parts.Length == 2 && parts[1] is "disconnect" or "connect":
                SetConnected(parts[1] == "connect");
                return true;
            default:
                return false;
        }
    }

    private async Task Receive<T>(ChannelReader<T> reader, string name, Action<T> received,
        CancellationToken cancellationToken)
    {
        try
        {
            await foreach (var item in reader.ReadAllAsync(cancellationToken))
            {
                Print(name, item);
                received(item);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private void Print(string name, object item)
    {
        var line = $"{name} {JsonConvert.SerializeObject(item, Formatting.None)}";
        lock (output)
        {
            output.WriteLine(line);
        }
    }
}
