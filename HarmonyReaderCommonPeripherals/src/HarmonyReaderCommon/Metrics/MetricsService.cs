/*
 * Gathers process, RFID and automation metrics and writes them to the backend's metrics channel.
 * Other code queues ObservationMetric counts into an unbounded channel through
 * ObservationMetricChannelWriter, and a loop started in the constructor drains it about once a
 * second. A timer, firing first after 5 seconds and then every 60, samples CPU and memory and sets
 * sendIntervalMetrics, which makes the next loop pass add general metrics and send. Between ticks
 * a message goes out only while a StreamMetrics trigger's expiration lies ahead. While the backend
 * is disconnected, queued observations are drained and dropped. Dispose stops the timer and
 * cancels the loop.
 */
using System.Diagnostics;
using System.Threading.Channels;
using AsyncAwaitBestPractices;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Metrics;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Models;
using Serilog;

namespace HarmonyReaderCommon.Metrics;

public class MetricsService : IMetricsInterface, IDisposable
{
    private readonly Channel<ObservationMetric> observationMetricChannel;
    private readonly Timer intervalMetricsTimer;
    /// <summary>
    /// Set on the timer thread and cleared by the send loop once a pass has attached general
    /// metrics.
    /// </summary>
    private bool sendIntervalMetrics;

    private readonly TimeSpan metricsInterval = TimeSpan.FromSeconds(1);

    /// <summary>
    /// MinValue keeps the stream window closed until a StreamMetrics trigger arrives.
    /// </summary>
    private DateTime sendMetricsStreamUntil = DateTime.MinValue;

    private double? cpuUsage;
    private long? memoryUsage;
    /// <summary>
    /// Total processor seconds at the previous timer tick; since it starts at zero, the first tick
    /// measures all CPU time used since process start.
    /// </summary>
    private double previousCpuTime;
    private readonly CancellationTokenSource cancellationTokenSource = new();

    private const int UpdateIntervalInSecondsForIntervalMetrics = 60;

    private static readonly ILogger Log = Serilog.Log.ForContext<MetricsService>();

    private readonly IBackendInterface backend;

    public AutomationMetrics AutomationMetrics { get; set; }

    public ChannelWriter<ObservationMetric> ObservationMetricChannelWriter => observationMetricChannel.Writer;

    /// <summary>
    /// The loop overwrites the observation fields of this same object on every send.
    /// </summary>
    public RfidMetrics RfidMetrics { get; set; }

    public bool? NtpSynchronised { get; set; }

    public List<string> NtpServers { get; set; }

    public MetricsService(IBackendInterface backend, ITriggerProcessorInterface triggerProcessor)
    {
        this.backend = backend;
        triggerProcessor.OnTrigger += TriggerProcessorOnOnTrigger;
        observationMetricChannel = Channel.CreateUnbounded<ObservationMetric>();

        // Started without awaiting; it runs until Dispose cancels the token, and exceptions
        // escaping it are only logged.
        SendMetrics(cancellationTokenSource.Token).SafeFireAndForget((ex) => Log.Error(ex, "Exception in SendMetrics"));

        intervalMetricsTimer = new Timer(CalculateIntervalMetrics, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(UpdateIntervalInSecondsForIntervalMetrics));
    }

    private void TriggerProcessorOnOnTrigger(ReadPointTrigger trigger)
    {
        if (trigger.Type == ReadPointTriggerType.StreamMetrics)
        {
            // Uses the trigger's expiration, or else now plus five minutes; each new trigger
            // replaces the previous end time, which may shorten it.
            sendMetricsStreamUntil = trigger.Stream?.Expiration ?? DateTime.UtcNow.AddMinutes(5);
            Log.Information("Will send metrics stream until {SendMetricsStreamUntil}", sendMetricsStreamUntil);
        }
    }

    private void CalculateIntervalMetrics(object state)
    {
        // When HardwareInformation.App is true, sampling is skipped but the flag is still set, so
        // general metrics go out with CPU and memory left at their earlier values, or null if they
        // were never sampled.
        if (!HardwareInformation.App)
        {
            try
            {
                Process process = Process.GetCurrentProcess();
                var processorTime = process.TotalProcessorTime.TotalSeconds;
                // This assumes exactly 60 seconds between ticks: 3 CPU seconds on 4 cores gives 3
                // / 60 / 4 = 0.0125, i.e. 1.25%.
                cpuUsage = (processorTime - previousCpuTime) / UpdateIntervalInSecondsForIntervalMetrics / Environment.ProcessorCount;
                memoryUsage = process.WorkingSet64;
                previousCpuTime = processorTime;

                Log.Debug("Current cpuUsage {CpuUsage:P1} and memoryUsage {MemoryUsage}", cpuUsage, memoryUsage);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Exception in CalculateIntervalMetrics");
            }
        }

        sendIntervalMetrics = true;
    }

    private async Task SendMetrics(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                Stopwatch s = Stopwatch.StartNew();
                List<ObservationMetric> observations = [];
                // Drains everything queued so far before checking the connection, so counts queued
                // while disconnected are discarded.
                while (observationMetricChannel.Reader.TryRead(out ObservationMetric observation))
                {
                    observations.Add(observation);
                }

                if (backend.IsConnected)
                {
                    ReadPointMetrics metrics = new()
                    {
                        Timestamp = DateTime.UtcNow,
                        Automation = AutomationMetrics,
                    };

                    // True while the stream window opened by a StreamMetrics trigger is still
                    // open.
                    bool sendMetrics = sendMetricsStreamUntil > DateTime.UtcNow;

                    Log.Verbose("Calculating metrics...");

                    if (sendIntervalMetrics)
                    {
                        // GC.GetTotalMemory(true) forces a collection before reading, which adds
                        // to this pass's duration.
                        metrics.General = new GeneralMetrics
                        {
                            HostName = backend.HostName,
                            LocalIpAddresses = backend.IpAddresses,
                            CpuUsage = cpuUsage,
                            MemoryUsage = memoryUsage,
                            DiskFreeSpace = new DriveInfo(AppContext.BaseDirectory).AvailableFreeSpace,
                            GcTotalMemory = GC.GetTotalMemory(true),
                            ConnectionId = backend.ConnectionId,
                            NtpSynchronised = NtpSynchronised,
                            NtpServers = NtpServers,
                        };

                        if (!HardwareInformation.App)
                        {
                            try
                            {
                                // These memory sizes are read at send time, separately from
                                // memoryUsage, which is sampled by the timer.
                                metrics.General.WorkingSet64 = Process.GetCurrentProcess().WorkingSet64;
                                metrics.General.PrivateMemorySize64 = Process.GetCurrentProcess().PrivateMemorySize64;
                                metrics.General.VirtualMemorySize64 = Process.GetCurrentProcess().VirtualMemorySize64;
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, "Exception in gathering memory information: {Message}", ex.Message);
                            }

                            try
                            {
                                var clientUptime = TimeSpan.Zero;
                                Process currentProcess = Process.GetCurrentProcess();
                                if (currentProcess != null)
                                {
                                    var startTime = currentProcess.StartTime;
                                    // The start time is converted to UTC to match the UTC
                                    // timestamp; ConnectedSince below is subtracted as is.
                                    clientUptime = metrics.Timestamp.GetValueOrDefault() - startTime.ToUniversalTime();
                                }
                                else
                                {
                                    Log.Warning("Current process is null");
                                }

                                var connectionUptime = metrics.Timestamp.GetValueOrDefault() - backend.ConnectedSince;

                                metrics.General.ClientUptime = clientUptime;
                                metrics.General.ConnectionUptime = connectionUptime;
                            }
                            catch (Exception ex)
                            {
                                Log.Information("Exception in gathering uptime: {Message}", ex.Message);
                            }
                        }

                        // Cleared so general metrics go out once per timer tick, and that pass
                        // always sends.
                        sendIntervalMetrics = false;
                        sendMetrics = true;
                    }

                    if (sendMetrics)
                    {
                        // If RfidMetrics is null, the message carries no RFID section and the
                        // drained counts are not reported.
                        metrics.Rfid = RfidMetrics;
                        if (metrics.Rfid != null)
                        {
                            // For counts {antenna 1: 3}, {antenna 1: 2}, {antenna 2: 4} and {no
                            // antenna: 1}, Observations is 10 and ObservationsPerAntenna is [(1,
                            // 5), (2, 4)].
                            metrics.Rfid.Observations = observations.Sum(o => o.Count);
                            if (observations.Any(o => o.Antenna.HasValue))
                            {
                                metrics.Rfid.ObservationsPerAntenna = observations.Where(o => o.Antenna.HasValue)
                                    .GroupBy(o => o.Antenna)
                                    .Select(o => new KeyValuePair<int?, int>(o.Key, o.Sum(p => p.Count)))
                                    .ToList();
                            }
                            else
                            {
                                // Null, not an empty list, when no observation carries an antenna;
                                // frequencies follow the same rule.
                                metrics.Rfid.ObservationsPerAntenna = null;
                            }

                            if (observations.Any(o => o.Frequency.HasValue))
                            {
                                metrics.Rfid.ObservationsPerFrequency = observations.Where(o => o.Frequency.HasValue)
                                    .GroupBy(o => o.Frequency)
                                    .Select(o => new KeyValuePair<decimal?, int>(o.Key, o.Sum(p => p.Count)))
                                    .ToList();
                            }
                            else
                            {
                                metrics.Rfid.ObservationsPerFrequency = null;
                            }
                        }

                        try
                        {
                            // Write failures are logged and the loop keeps running; the metrics
                            // for this pass are lost.
                            await backend.MetricsChannelWriter.WriteAsync(metrics, cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                            Log.Information("Writing metrics to channel canceled");
                        }
                        catch (ChannelClosedException)
                        {
                            Log.Information("Error writing metrics to channel: channel closed");
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "Error writing metrics to channel");
                        }

                        Log.Debug("Metrics {@Metrics}", metrics);
                    }
                }

                var duration = s.ElapsedMilliseconds;
                // A 200 ms pass leaves an 800 ms wait; a pass longer than 500 ms leaves less than
                // 500 ms, so the wait becomes five seconds.
                var delayTimeSpan = metricsInterval.Subtract(TimeSpan.FromMilliseconds(duration));
                if (delayTimeSpan.TotalMilliseconds < 500)
                {
                    Log.Information("Slow metrics calculation, delaying to five seconds");
                    delayTimeSpan = TimeSpan.FromSeconds(5);
                }

                // Cancellation during the wait is swallowed by the empty catch, and the while
                // condition then ends the loop.
                await Task.Delay(delayTimeSpan, cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in sending metrics");
                // After an unexpected error, the loop backs off for five minutes before the next
                // pass.
                await Task.Delay(TimeSpan.FromMinutes(5), cancellationToken);
            }
        }
    }

    public void Dispose()
    {
        // Stops further timer ticks, then cancels the send loop's token.
        intervalMetricsTimer?.Dispose();
        cancellationTokenSource?.Cancel();
    }
}
