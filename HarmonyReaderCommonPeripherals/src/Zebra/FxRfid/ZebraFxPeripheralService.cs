/*
 * Drives an RFID reader over two channels: the LLRP link inherited from the base service, and an
 * XML reader-management web service reached by HTTPS with a fallback to HTTP. Each management call
 * builds a Command that carries the shared session id and a rising message id, then goes through
 * PostReaderManagementMessage, which renews an expired session once. Connect logs in, reads reader
 * details and fills regulationRegionStandards, tidies config and NTP, then opens LLRP under a
 * keep-alive watchdog. ApplySettings and GetAntennaConfiguration use that table to choose region,
 * channels and mode index. Counts of socket closures or failed connects trigger a reboot.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Timers;
using System.Xml;
using System.Xml.Serialization;
using AsyncAwaitBestPractices;
using HarmonyCommon.Constants;
using HarmonyCommon.Enums;
using HarmonyCommon.Extensions;
using HarmonyCommon.Models;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Rfid;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.GenericLlrp;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using HarmonyReaderCommon.Peripherals.Zebra.FxRfid.RM;
using HarmonyReaderCommon.Transport;
using Nito.AsyncEx.Synchronous;
using Serilog;
using DoLogin = HarmonyReaderCommon.Peripherals.Zebra.FxRfid.RM.DoLogin;

namespace HarmonyReaderCommon.Peripherals.Zebra.FxRfid;

/// <summary>
/// Adds the reader's management web service, status LED, NTP, firmware update and reboot support on
/// top of the generic LLRP service. The instance state below is changed from the connect path and
/// also from event handlers, timers and fire-and-forget tasks.
/// </summary>
public class ZebraFxPeripheralService : GenericLlrpPeripheralService, IPeripheralFirmwareVersionInterface, IPeripheralInterface,
    IPeripheralBackendConnectionStateInterface, IPeripheralRebootInterface, IPeripheralNtpInterface, IPeripheralUpdateDeviceFirmwareInterface
{
    /// <summary>
    /// Static, so it is shared by all instances. Connect reassigns it with a ModelName property, so
    /// after any connect every instance logs with the model name of the last reader that connected.
    /// </summary>
    internal static ILogger Log = Serilog.Log.ForContext<ZebraFxPeripheralService>();
    /// <summary>
    /// SetUserLed sends the member name in lower case as the LED colour, so Yellow is sent as
    /// "yellow". Off is used by Disconnect to switch the LED off.
    /// </summary>
    private enum ColorEnum
    {
        Off,
        Red,
        Green,
        Yellow
    }

    /// <summary>
    /// Both clients target the same host. httpsClient is always tried first. This client is used
    /// only after the HTTPS request throws HttpRequestException. Both have a 30 second timeout and
    /// are disposed in DisposeAsync.
    /// </summary>
    private readonly System.Net.Http.HttpClient httpClient;
    private readonly System.Net.Http.HttpClient httpsClient;

    /// <summary>
    /// Pre-incremented on every send, so the first message carries id 1001. A send that renews the
    /// session uses two ids, one for the first attempt and one for the retry.
    /// </summary>
    private int readerManagementId = 1000;
    /// <summary>
    /// Cache of the last LED state requested through SetLed. UpdateStatusLed compares against it
    /// and the colour to skip web calls that would change nothing. The defaults are Off and not
    /// blinking.
    /// </summary>
    private bool currentLedBlinking;
    private ColorEnum currentLedColor;
    /// <summary>
    /// Upper bound in milliseconds for one LED update started by UpdateStatusLed.
    /// </summary>
    private const int DefaultCancellationTokenTimeout = 10000;
    /// <summary>
    /// Counts transport errors since the service started. LlrpClientOnSocketClosedAsync reboots
    /// once the count goes above 5. SetActiveRegion sets it back to zero.
    /// </summary>
    private int socketClosedCount;
    /// <summary>
    /// One-shot watchdog created in each Connect, restarted on every keep-alive and disposed in
    /// Disconnect.
    /// </summary>
    private System.Timers.Timer? keepAliveCheckTimer;
    /// <summary>
    /// Set by the login in Connect and replaced whenever a reply carries error code 197. Each
    /// command copies the value when it is built, so later renewals do not change commands already
    /// built.
    /// </summary>
    private string? sessionId;
    /// <summary>
    /// While true, GetSessionId returns null at once instead of sending a second login.
    /// </summary>
    private bool isRetrievingSessionId;
    /// <summary>
    /// Host of an Ethernet TCP transport. Both HTTP base addresses are built from it in the
    /// constructor.
    /// </summary>
    private readonly string? address;
    /// <summary>
    /// Consecutive failed LLRP connects. The fourth failure in a row triggers a reboot, and a
    /// successful connect resets the count to zero.
    /// </summary>
    private int readerConnectionFailures;
    /// <summary>
    /// Taken from the reader details in Connect. The value "3.1.12" turns off NTP handling in
    /// Connect and NtpSynchronisedCheck.
    /// </summary>
    private string? readerFirmwareVersion;
    /// <summary>
    /// Set only by SetBackendConnectionState. UpdateStatusLed uses it to choose between red
    /// blinking and a solid green or yellow.
    /// </summary>
    private bool backendConnected;
    /// <summary>
    /// Pairs each frequency regulation with the reader region and standard that implement it.
    /// GetReaderInformation rebuilds it. Several standards can share one regulation: ApplySettings
    /// takes the first pair for a regulation, while GetAntennaConfiguration maps back from the
    /// standard name.
    /// </summary>
    private List<Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>> regulationRegionStandards = new();

    /// <summary>
    /// Raised by NtpSynchronisedCheck with the reader's NTP server list, which may be null, and the
    /// ntpq result.
    /// </summary>
    public event Action<List<string>, bool?>? OnNtpInformationChanged;
    /// <summary>
    /// Raised during Connect after base.Connect returns, even when the LLRP connect failed, as long
    /// as reading the reader information succeeded.
    /// </summary>
    public event Action<string?>? OnFirmwareVersionChanged;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="transport">Transport to use</param>
    public ZebraFxPeripheralService(ITransport transport) : base(transport)
    {
        // Only an Ethernet TCP transport supplies a host. Both HTTP clients below build their base
        // address from it.
        if (transport.TransportParameters is EthernetTcpTransportParameters etp)
        {
            address = etp.Address;
        }

        var handler = new System.Net.Http.HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
            {
                return true;
            }
        };

        httpClient = new System.Net.Http.HttpClient
        {
            BaseAddress = new Uri($"http://{address}"),
            Timeout = TimeSpan.FromSeconds(30),
        };

        httpsClient = new System.Net.Http.HttpClient(handler)
        {
            BaseAddress = new Uri($"https://{address}"),
            Timeout = TimeSpan.FromSeconds(30),
        };

        // Every transport error is sent to socket-closure counting, diagnostics and, past the
        // limit, a reboot.
        transport.OnError += LlrpClientOnSocketClosed;
        Log.Information("Service started");
    }

    /// <summary>
    /// The event handler is synchronous, so the async work is started without being awaited.
    /// Exceptions from it are only logged.
    /// </summary>
    private void LlrpClientOnSocketClosed()
    {
        LlrpClientOnSocketClosedAsync().SafeFireAndForget((Exception ex) =>
        {
            Log.Error(ex, "Exception in LlrpClientOnSocketClosedAsync");
        });
    }

    /// <summary>
    /// Gathers diagnostics for the log only. CPU, RAM and a filtered system log come through the
    /// management service. When the service runs on the reader itself, the local ps -aux and free
    /// output is added. A failed query shows up as null values in the log entries.
    /// </summary>
    private async Task LogReaderInformation(CancellationToken cancellationToken)
    {
        var cpu = await GetCpuUsage(cancellationToken);
        Log.Information("CPU usage is system {CpuSystem}%; user {CpuUser}%", cpu?.System, cpu?.User);

        var memory = await GetRamUsage(cancellationToken);
        Log.Information("RAM usage is total {RamTotal}; used {RamUsed}; free {RamFree}", memory?.Total, memory?.Used, memory?.Free);

        // Reader log
        var readerLog = await RetrieveSystemLog(cancellationToken);
        Log.Information("Retrieved Zebra logs: {@Logs}", readerLog);

        // ps and free are run as local processes, which only reach the reader when this service
        // runs on it.
        if (RunsOnReader)
        {
            // ps -aux
            var psAuxResult =
                await HarmonyReaderCommon.Peripherals.PeripheralManagement.LinuxProcesses<ZebraFxPeripheralService>.Execute(null, "ps", "-aux", cancellationToken);
            Log.Information("ps -aux: {@PsAux}", psAuxResult);

            // free
            var freeResult =
                await HarmonyReaderCommon.Peripherals.PeripheralManagement.LinuxProcesses<ZebraFxPeripheralService>.Execute(null, "free", "", cancellationToken);
            Log.Information("free: {@PsAux}", freeResult);
        }
    }

    /// <summary>
    /// Logs the reader information, limited to one minute
    /// </summary>
    private async Task LogReaderInformation()
    {
        // Caps the gathering at one minute. Cancellation is logged as information and any other
        // error is logged, so callers of this overload never see an exception.
        var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(1));
        try
        {
            await LogReaderInformation(cancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
            Log.Information("Gathering information after socket closed canceled");
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Error in gathering information after socket closed");
        }
        finally
        {
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Called when a client detects a closed socket
    /// </summary>
    private async Task LlrpClientOnSocketClosedAsync()
    {
        // The count is never reset here, so closures build up until SetActiveRegion resets them or
        // the service restarts. Closures 1 to 5 only gather diagnostics; the sixth passes the
        // limit of 5, and diagnostics are still gathered before Reboot is called.
        socketClosedCount += 1;
        Log.Information("Socket closed {Count} times since last reboot", socketClosedCount);

        await LogReaderInformation();

        if (socketClosedCount <= 5)
            return;

        Log.Error("Socket has been closed too often, rebooting...");
        await Reboot();
    }

    /// <summary>
    /// Sets the led depending on connection state
    /// </summary>
    private async Task SetLed(ColorEnum color, bool blink, CancellationToken cancellationToken)
    {
        // The cache is updated before the request is sent. A cancelled request therefore still
        // counts as applied, and UpdateStatusLed will not resend it until the wanted state
        // changes. Only cancellation is caught; HTTP failures propagate to the caller.
        Log.Information("Reader Status LED to {Color} (blinking: {Blink})", color, blink);

        currentLedColor = color;
        currentLedBlinking = blink;
        try
        {
            // Duration 0 gives a steady state, so the LED keeps this colour until the next call.
            await SetUserLed(color, 0, blink, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            Log.Information("Setting LED canceled");
        }
    }

    /// <summary>
    /// Dispose the service
    /// </summary>
    public override async ValueTask DisposeAsync()
    {
        // The HTTP clients are disposed before the base service. Management calls made after this
        // end in ObjectDisposedException, which PostReaderManagementMessage turns into a null
        // reply.
        Log.Information("Disposing Zebra reader...");

        httpClient.Dispose();
        httpsClient.Dispose();

        await base.DisposeAsync();

        Log.Information("Zebra reader disposed");
    }

    /// <summary>
    /// Update the status LED
    /// </summary>
    private async Task UpdateStatusLed()
    {
        // Decision table: backend connected with RFID enabled gives solid green, backend connected
        // without RFID gives solid yellow, and no backend gives blinking red. For example,
        // backendConnected true and RfidEnabled false gives Yellow and not blinking.
        bool blinking;
        ColorEnum color;
        if (backendConnected)
        {
            if (RfidEnabled)
            {
                color = ColorEnum.Green;
                blinking = false;
            }
            else
            {
                color = ColorEnum.Yellow;
                blinking = false;
            }
        }
        else
        {
            color = ColorEnum.Red;
            blinking = true;
        }

        // Create cancellationToken that waits for 10000 ms
        var cancellationTokenSource =
            CancellationTokenSource.CreateLinkedTokenSource(RunCancellationToken,
                new CancellationTokenSource(DefaultCancellationTokenTimeout).Token);

        // Set the led
        if (currentLedColor != color || currentLedBlinking != blinking)
        {
            // Sends only when the colour or blink state differs from the cache. This keeps
            // repeated RoSpec events and backend notifications from sending the same LED command
            // again.
            await SetLed(color, blinking, cancellationTokenSource.Token);
        }

        // The linked source ends the wait either when the service stops or after 10 seconds,
        // whichever comes first.
        cancellationTokenSource.Cancel();
        cancellationTokenSource.Dispose();
    }

    /// <summary>
    /// Overrides the LLRP connect method
    /// </summary>
    /// <param name="cancellationToken">Cancellation token to cancel operation</param>
    /// <returns>True if successful; false otherwise</returns>
    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        // Order matters. The login comes first because every later command copies sessionId. The
        // LED is then set to blinking yellow through SetUserLed directly, which leaves the LED
        // cache unchanged. Reader details, config clean-up and NTP follow, and only then the LLRP
        // link. Any exception makes the method return false. OperationCanceledException is logged
        // as information, HttpRequestException as a warning and everything else as an error.
        try
        {
            // Get sid
            sessionId = await GetSessionId(cancellationToken);

            // Set LED
            await SetUserLed(ColorEnum.Yellow, 0, true, cancellationToken);

            Log.Information("Connecting...");

            // Besides the details, this call rebuilds regulationRegionStandards and the supported
            // regulations that ApplySettings checks later.
            var readerInformation = await GetReaderInformation(cancellationToken);
            readerFirmwareVersion = readerInformation.ReaderFirmware;

            // On the first boot, and only when not in App mode, the bundled application is set to
            // start automatically.
            if (HardwareInformation.IsFirstBoot && !HardwareInformation.App)
            {
                Log.Information("First boot");

                // Auto start HarmonyReader.app
                await SetAutostartApplication("HarmonyReader", true, cancellationToken);
            }

            // Discard config changes which weren't saved
            await IfConfigHasChangedDiscardChanges(cancellationToken);


            // NTP is left alone for firmware "3.1.12" and in App mode. Otherwise the server is
            // written only when the first listed server is missing or differs. For example, if the
            // reader lists server A first and NtpServer is B, then B is set and the config is
            // saved.
            if (readerFirmwareVersion != "3.1.12" && !HardwareInformation.App)
            {
                // This is an EpcGlobal command, so it carries no session id.
                var currentNtpServer = await GetNtpServers(cancellationToken);
                var firstNtp = currentNtpServer?.ReturnValue?.ReturnValueList?.Values?.FirstOrDefault();
                Log.Information("First NTP server at connect is: {FirstNtpServer}", firstNtp);

                if (string.IsNullOrEmpty(firstNtp) || firstNtp != NtpServer)
                {
                    Log.Information("Setting NTP server to {NtpServer}", NtpServer);
                    await SetNtpServer(NtpServer, cancellationToken);

                    // Save config changes
                    await IfConfigHasChangedSaveChanges(cancellationToken);
                }
            }

            // Connect TCP client
            Log.Information("Starting keepAliveCheckTimer");
            // One-shot timer of 30 seconds. The handler added to OnKeepAliveReceived stops and
            // restarts it, so it fires only after 30 seconds pass without any keep-alive.
            keepAliveCheckTimer = new System.Timers.Timer();
            keepAliveCheckTimer.AutoReset = false;
            keepAliveCheckTimer.Interval = 30000;
            // The handler captures this Connect's timer. Each Connect adds one more handler to the
            // base event.
            base.OnKeepAliveReceived += () =>
            {
                keepAliveCheckTimer.Stop();
                keepAliveCheckTimer.Start();
            };
            // A false result does not throw. It is handled further down, after logging, hardware
            // information and the firmware event have run.
            bool result = await base.Connect(cancellationToken);

            // Elapsed is hooked only after base.Connect returns, so a timer that expires while the
            // link is still being set up does nothing.
            keepAliveCheckTimer.Elapsed += OnKeepAliveExpired;
            // Reassigns the static logger, so all later entries from any instance carry this model
            // name.
            Log = Log.ForContext("ModelName", readerInformation.Model);
            Log.Information("Connected {Result}", result);

            // Hardware information is recorded even when the LLRP connect failed.
            HardwareInformation.SetHardwareInformation(readerInformation.Brand, readerInformation.Model,
                readerInformation.SerialNumber, readerInformation.MacAddress, null);

            OnFirmwareVersionChanged?.Invoke(readerInformation.ReaderFirmware);

            // Log reader information for first time
            await LogReaderInformation(cancellationToken);

            // Failure path. Each failure raises the count, and the fourth in a row reboots the
            // reader. After that the method still waits 5 minutes, unless cancelled, before
            // returning false to the caller that reconnects.
            if (!result)
            {
                readerConnectionFailures += 1;
                if (readerConnectionFailures > 3)
                {
                    Log.Warning("Reader connection failures limit reached, rebooting...");
                    await Reboot();
                }

                // Prevent rapid reconnecting when app is rebooting
                try
                {
                    await Task.Delay(TimeSpan.FromMinutes(5), cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Ignore
                }
                return false;
            }

            // A successful connect clears the failure streak.
            readerConnectionFailures = 0;

            readerInformation = null;
        }
        catch (OperationCanceledException)
        {
            Log.Information("Connect operation was canceled");
            return false;
        }
        catch (HttpRequestException exception)
        {
            Log.Warning("Error in connecting to Zebra reader: {Message}", exception.Message);
            return false;
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Error in connecting to Zebra reader");
            return false;
        }

        // Reached only on success. It replaces the blinking yellow with the colour that fits the
        // current backend and RFID state.
        await UpdateStatusLed();
        return true;
    }

    /// <summary>
    /// Gets called when keep alive hasn't been received for long time, which should mean the reader is rebooting 
    /// </summary>
    /// <param name="obj">object</param>
    /// <param name="args">args</param>
    private void OnKeepAliveExpired(object? obj, ElapsedEventArgs args)
    {
        // Timer Elapsed runs on a thread-pool thread. The timer is stopped, then Disconnect runs
        // in the background with a 30 second limit. If Disconnect throws, a reboot is tried, and a
        // failed reboot is only logged. SafeFireAndForget logs anything that escapes.
        keepAliveCheckTimer!.Stop();
        Log.Warning("Keep alive not received for 30 seconds, disconnecting...");
        Task.Run(async () =>
        {
            // Call disconnect, this timer is the one sending the messages, so it won't deadlock itself 
            var disconnectTimeOut = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            try
            {
                await Disconnect(disconnectTimeOut.Token);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error in disconnecting after not receiving keep alive for a long time, rebooting...");
                try
                {
                    await Reboot();
                }
                catch (Exception exceptionReboot)
                {
                    Log.Error(exceptionReboot, "Error in rebooting");
                }
            }
            finally
            {
                disconnectTimeOut.Dispose();
            }
        }).SafeFireAndForget((ex) =>
        {
            Log.Error(ex, "Exception in OnKeepAliveExpired");
        });
    }

    /// <summary>
    /// Disconnect from the reader
    /// </summary>
    /// <param name="cancellationToken">Token to cancel the operation</param>
    protected override async Task Disconnect(CancellationToken cancellationToken)
    {
        // The watchdog is disposed before the base disconnect so it is no longer running during
        // teardown. Afterwards the LED is switched off with CancellationToken.None, which keeps a
        // cancelled shutdown token from skipping that step. The LED cache becomes Off.
        keepAliveCheckTimer?.Dispose();

        await base.Disconnect(cancellationToken);

        // Turn of the LED
        await SetLed(ColorEnum.Off, false, CancellationToken.None);

        Log.Information("Zebra disconnected");
    }

    /// <summary>
    /// Reboot the device
    /// </summary>
    public async Task Reboot()
    {
        // Unsaved config changes are discarded first, then a shutdown with RestartNeeded is
        // posted. Both use RunCancellationToken. Cancellation is only logged, while HTTP failures
        // on both HTTPS and HTTP propagate to the caller.
        try
        {
            // Discard config changes which weren't saved
            await IfConfigHasChangedDiscardChanges(RunCancellationToken);

            Command command = new()
            {
                ReaderDeviceMotoRfid = new()
                {
                    SessionId = sessionId,
                    ShutDown = new()
                    {
                        RestartNeeded = true,
                    }
                }
            };

            await PostReaderManagementMessage(command, RunCancellationToken);
        }
        catch (OperationCanceledException)
        {
            Log.Information("Rebooting was canceled");
        }
    }

    /// <summary>
    /// Does nothing unless LLRP is connected. The region step is skipped in App mode or without a
    /// session id. base.ApplySettings runs after it inside the same try, so an exception in the
    /// region step also skips the common settings, and only the exception message is logged.
    /// </summary>
    [SuppressMessage("Major Code Smell", "S135:Loops should not contain more than one \"break\" or \"continue\" statement")]
    public override async Task ApplySettings(SettingsRoot? harmonySettings)
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
            return;

        Log.Information("Applying settings");

        try
        {
            if (!HardwareInformation.App)
            {
                if (sessionId != null)
                {
                    // A null regulation in the settings leaves the reader region untouched. Only
                    // the common settings are applied then.
                    var frequencyRegulation = harmonySettings?.Rfid?.RegulationAndFrequencies?.FrequencyRegulation;
                    if (frequencyRegulation.HasValue)
                    {
                        var regulationConfiguration =
                            RfidRegulatory.FrequencyRegulations.Find(r => r.FrequencyRegulation == frequencyRegulation.Value);
                        // Local regulation definition. Its channels are turned into whole kHz
                        // strings, so 865.7 MHz becomes "865700". A regulation missing from the
                        // local table gives an empty array.
                        var requestedChannelsInMhz = regulationConfiguration?.ChannelsInMhz ?? [];
                        var requestedFrequenciesInKhz = requestedChannelsInMhz.Select(item => ((int)(item * 1000)).ToString(CultureInfo.InvariantCulture)).ToArray();

                        // Only regulations found on the reader in GetReaderInformation are
                        // applied. Others only log a warning.
                        if (RfidCapabilities.SupportedFrequencyRegulations.Contains(frequencyRegulation.Value))
                        {
                            var activeRegion = await GetActiveRegion(RunCancellationToken);

                            // Set region standard
                            if (activeRegion != null)
                            {
                                // The table and the supported list are filled in the same switch
                                // in GetReaderInformation, so a regulation that passed the check
                                // above has at least one pair. When several standards map to it,
                                // the first pair added is used.
                                var requestedFrequencyRegulationRegions =
                                    regulationRegionStandards.FindAll(r => r.Item1.Equals(frequencyRegulation.Value));
                                var requestedFrequencyRegulationRegion = requestedFrequencyRegulationRegions.First().Item2;

                                if (requestedFrequencyRegulationRegion != null)
                                {
                                    // Asks for the standards of that region, with their channel
                                    // lists. ChannelsSupported is read from the result below.
                                    var regionStandardList = await GetRegionStandardList(requestedFrequencyRegulationRegion.RegionName, RunCancellationToken);

                                    if (regionStandardList != null)
                                    {
                                        // The standard is matched by exact name.
                                        var regionStandard = regionStandardList.ReturnValueList.Values.Find(s => s.StandardName
                                            .Equals(requestedFrequencyRegulationRegion.StandardName));

                                        if (regionStandard != null)
                                        {
                                            // Evaluates as (reader flag equals "true") != local
                                            // AllowChannelSelection. A mismatch only logs a
                                            // warning, and the decision further down needs both
                                            // flags to be true.
                                            if (regionStandard.IsChannelSelectionSupported == "true" != (regulationConfiguration?.AllowChannelSelection ?? false))
                                            {
                                                Log.Warning("The Harmony regulation constant 'IsChannelSelectionSupported' deviates from the RFID reader's standard: {StandardName}", regionStandard.StandardName);
                                            }

                                            // Compares the reader's channel list with the local
                                            // kHz list, in order. The warning is logged only when
                                            // the local definition allows channel selection.
                                            // Nothing is changed either way.
                                            var supportedChannels = regionStandard.ChannelsSupported.Split(',');
                                            if (!supportedChannels.SequenceEqual(requestedFrequenciesInKhz))
                                            {
                                                if (regulationConfiguration?.AllowChannelSelection ?? false)
                                                {
                                                    Log.Warning("The Harmony regulation constant 'SupportChannels' deviates from the RFID reader's standard: {StandardName}", regionStandard.StandardName);
                                                }
                                            }

                                            // Channel indexes currently in use, as strings
                                            // reported by the reader.
                                            var currentFrequencyIndexes = activeRegion.ChannelsUsedList.ChannelsUsed.ToArray();

                                            // Preference order: explicit ActiveFrequencies from
                                            // the settings, turned into kHz strings; then, for the
                                            // two 916 MHz ETSI variants, the local channel list
                                            // with every value at or below 900 MHz replaced by "";
                                            // otherwise null.
                                            var autoSelectChannels = harmonySettings.Rfid?.RegulationAndFrequencies?.ActiveFrequencies
                                                    ?.Select(item => ((int)(item * 1000)).ToString(CultureInfo.InvariantCulture)).ToArray() ??
                                                // We want to reduce idle time, using limited number of channels makes a lot of sense
                                                (frequencyRegulation == FrequencyRegulationEnum.Etsi302208_916_3Channel
                                                 || frequencyRegulation == FrequencyRegulationEnum.Etsi302208_916_2Channel
                                                    ? regulationConfiguration?.ChannelsInMhz?.Select(item => item > 900 ? ((int)(item * 1000)).ToString(CultureInfo.InvariantCulture) : "").ToArray()
                                                    : null);

                                            var availableChannelsStrings = regionStandard.ChannelsSupported.Split(',');
                                            // A null selection falls back to all reader channels.
                                            // Even a given selection is used only when both the
                                            // reader standard and the local definition allow
                                            // channel selection; otherwise all reader channels are
                                            // used.
                                            autoSelectChannels ??= availableChannelsStrings;
                                            autoSelectChannels = regionStandard.IsChannelSelectionSupported == "true"
                                                                 && regulationConfiguration?.AllowChannelSelection == true
                                                ? autoSelectChannels
                                                : availableChannelsStrings;

                                            // Maps kHz strings to 1-based positions in the reader
                                            // list. With reader list "865700,866300,866900,867500"
                                            // and selection ["866300","867500"], the result is
                                            // ["2","4"]. An entry not in the list, including "",
                                            // gives IndexOf -1 and becomes "0". The later check
                                            // compares the arrays in order, so the same channels
                                            // in a different order still count as a change.
                                            var requestedFrequencyIndexes =
                                                autoSelectChannels.Select(item => (availableChannelsStrings.ToList().IndexOf(item) + 1).ToString()).ToArray();

                                            // Don't change to region if it is the same standard
                                            if (activeRegion.StandardName != requestedFrequencyRegulationRegion.StandardName
                                                || !currentFrequencyIndexes.SequenceEqual(requestedFrequencyIndexes))
                                            {
                                                // Hopping is turned on only for more than one
                                                // channel: ["3"] gives false and ["1","2","3"] gives
                                                // true.
                                                ActiveRegionReturnValue setRegion = new()
                                                {
                                                    StandardName = requestedFrequencyRegulationRegion.StandardName,
                                                    RegionName = requestedFrequencyRegulationRegion.RegionName,
                                                    DoHopping = requestedFrequencyIndexes.Length > 1,                                            // Automatically enable/disable hopping
                                                    ChannelsUsedList = new ActiveRegionReturnValueChannelUsedList() { ChannelsUsed = requestedFrequencyIndexes.ToList() }
                                                };

                                                if (regionStandard.IsChannelSelectionSupported == "false")
                                                {
                                                    Log.Information("Channel selection not supported for this standard, passing empty channel array");
                                                }
                                                // SetActiveRegion discards pending changes first,
                                                // re-reads the region afterwards and saves the
                                                // config. A null return means the reply had no
                                                // SetActiveRegion part.
                                                var regionResponse =
                                                    await SetActiveRegion(setRegion, RunCancellationToken);

                                                if (regionResponse != null)
                                                {
                                                    Log.Information("Setting region successful with channel list: {ChannelList}", currentFrequencyIndexes);
                                                }
                                                else
                                                {
                                                    Log.Error("Error setting desired region: {StandardName}",
                                                        requestedFrequencyRegulationRegion.StandardName);
                                                }
                                            }
                                            else
                                            {
                                                Log.Information("Region and frequencies already set: {StandardName}, {CurrentChannelsIndexes}",
                                                    activeRegion.StandardName, currentFrequencyIndexes);
                                            }
                                        }
                                        else
                                        {
                                            Log.Warning("Unable to set frequency regulation, no standard found for {Standard}, {Regulation}",
                                                requestedFrequencyRegulationRegion.StandardName, frequencyRegulation.Value);
                                        }
                                    }
                                    else
                                    {
                                        Log.Error("Error retrieving regulation standard properties from reader");
                                    }
                                }
                                else
                                {
                                    Log.Warning("Unable to parse configured region because it is unsupported");
                                }
                            }
                            else
                            {
                                Log.Error("Error retrieving region");
                            }
                        }
                        else
                        {
                            Log.Warning("Configured region is unsupported");
                        }
                    }
                }
                else
                {
                    // Without a session id the region step is skipped, but the common settings
                    // below still run.
                    Log.Warning("Unable to retrieve sessionID");
                }
            }

            // Apply common settings
            await base.ApplySettings(harmonySettings);
        }
        catch (Exception exception)
        {
            Log.Error("Exception when trying to apply setting: {Message}", exception.Message);
        }
    }

    internal override AntennaConfigurationParameter GetAntennaConfiguration(SettingsRoot? settings, SettingsRfidAntenna? settingsAntenna = null)
    {
        // Blocks the calling thread until the active region is read, with no cancellation. The
        // standard name is then mapped back to a regulation through regulationRegionStandards. Any
        // standard listed for a regulation matches, and a name with no pair gives null.
        var activeRegion = GetActiveRegion(CancellationToken.None).WaitAndUnwrapException();
        var frequencyRegulation = regulationRegionStandards.Find(r => r.Item2.StandardName.Equals(activeRegion.StandardName))?.Item1;

        var antennaConfig = base.GetAntennaConfiguration(settings, settingsAntenna);

        // The first air-protocol setting is cast to the C1G2 inventory command. Any other type
        // makes the cast throw InvalidCastException.
        var inventoryCommand = (C1G2InventoryCommandParameter)antennaConfig.AirProtocolInventoryCommandSettings.First();

        // Mode indexes per frequency regulation
        ushort modeIndex = frequencyRegulation switch
        {
            FrequencyRegulationEnum.Etsi302208_865 => 19,
            FrequencyRegulationEnum.Etsi302208_916_2Channel => 19,
            FrequencyRegulationEnum.Etsi302208_916_3Channel => 19,
            FrequencyRegulationEnum.FccSection15_247_B => 17,
            FrequencyRegulationEnum.Japan_916_HighPower => 8,
            FrequencyRegulationEnum.China_920 => 8,
            _ => 19
        };

        // Mode index by regulation. The active standard "China" gives China_920 and index 8, and
        // "US FCC 15" gives 17. A standard with no mapped regulation falls to the default of 19.
        // Any RF control set by the base is replaced, and only ModeIndex is set.
        inventoryCommand.C1G2RfControl =
            new C1G2RfControlParameter()
            {
                ModeIndex = modeIndex,
            };

        return antennaConfig;
    }

    #region Update firmware

    /// <summary>
    /// Three stages through the management service: set the update parameters for the requested
    /// version, start the update, then poll progress. A reply carrying an Error stops the method,
    /// because ParseReaderManagementResult has already logged it. A null reply has no Error, so the
    /// method carries on. Cancellation is logged, and other exceptions propagate.
    /// </summary>
    public async Task UpdateDeviceFirmware(UpdateDeviceFirmwareParameters? updateDeviceFirmwareParameters)
    {
        var firmwareVersion = updateDeviceFirmwareParameters?.Version;
        Log.Information("Update device firmware requested to version {Version}", firmwareVersion);

        try
        {
            // A null version still builds a command. The version is placed as is at the end of the
            // image location.
            Command command = new()
            {
                ReaderDeviceMotoRfid = new()
                {
                    SessionId = sessionId,
                    SetFirmwareUpdateParams = new()
                    {
                        ImageLocationUrl = $"ftps://firmware-updates.example/Zebra/{firmwareVersion}",
                        Username = "<firmware-update-username>",
                        Password = "<firmware-update-password>",
                        UpdateAllPartitions = "false"
                    }
                }
            };

            var result = await PostReaderManagementMessage(command, RunCancellationToken);

            if (result?.Error != null)
            {
                // Error already handled and logged
                return;
            }

            Command commandUpdateFirmware = new()
            {
                ReaderDeviceMotoRfid = new()
                {
                    SessionId = sessionId,
                    DoFirmwareUpdate = new()
                }
            };

            var resultUpdateFirmware = await PostReaderManagementMessage(commandUpdateFirmware, RunCancellationToken);

            if (resultUpdateFirmware?.Error != null)
            {
                // Error already handled and logged
                return;
            }

            // Polls until the service is cancelled or progress reports "100" with activity
            // "Writing".
            while (!RunCancellationToken.IsCancellationRequested)
            {
                Command commandProgress = new()
                {
                    ReaderDeviceMotoRfid = new()
                    {
                        SessionId = sessionId,
                        GetFirmwareUpdateProgress = new()
                    }
                };

                var resultProgress = await PostReaderManagementMessage(commandProgress, RunCancellationToken);

                if (resultProgress?.Error != null)
                {
                    // Error already handled and logged
                    return;
                }

                var progress = resultProgress?.ReaderDeviceMotoRfid?.GetFirmwareUpdateProgress;
                Log.Information("Firmware update progress: {UpdateProgress}, {OverallProgress}, {CurrentActivity}, {CurrentStatus}, {ImageName}", progress?.UpdateProgress, progress?.OverallProgress, progress?.CurrentActivity, progress?.CurrentStatus, progress?.ImageName);

                var updateProgress = progress?.UpdateProgress;
                var currentActivity = progress?.CurrentActivity;

                // The wait comes before the exit check, so the final progress report is followed
                // by one more 500 ms pause. A cancelled service token ends the wait with
                // OperationCanceledException.
                await Task.Delay(TimeSpan.FromMilliseconds(500), RunCancellationToken);

                // Both values are compared as exact strings. Progress "100" with any other
                // activity keeps the loop going.
                if (updateProgress == "100" && currentActivity == "Writing")
                    break;
            }

            Log.Information("Firmware update seems completed");
        }
        catch (OperationCanceledException)
        {
            Log.Information("Update device firmware was canceled");
        }
    }

    #endregion

    /// <summary>
    /// Turns an HTTP response into a Reply. It is called once per attempt from
    /// PostReaderManagementMessage.
    /// </summary>
    private async Task<Reply?> ParseReaderManagementResult(System.Net.Http.HttpResponseMessage result, string originalMessage, bool printSessionError = true)
    {
        // A non-2xx status throws HttpRequestException here. On the HTTPS path,
        // PostReaderManagementMessage treats that like a connection failure and repeats the
        // request over HTTP.
        result.EnsureSuccessStatusCode();

        var content = await result.Content.ReadAsStreamAsync();

        Reply? reply;
        try
        {
            // A body that does not deserialise is logged and gives null, which callers treat like
            // a missing reply.
            reply = DeserialiseToObject<Reply>(content);
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Error in de-serialising Reader Management reply");
            return null;
        }

        if (reply?.Error != null)
        {
            // When printSessionError is false, error code 197 is not logged, so the first attempt
            // stays quiet about the session expiry that the caller retries. All other errors are
            // always logged.
            if (printSessionError || reply.Error.CustomErrorCode.Equals("197") == false)
            {
                Log.Error("Error in Reader Management message with id {CommandId}: {CustomErrorCode}- {Name}- {Description}, original message: {OriginalMessage}",
                    reply.Id, reply.Error.CustomErrorCode, reply.Error.Name, reply.Error.Description, originalMessage);
            }
        }

        Log.Information("Reply Reader Management message with id {CommandId}", reply?.Id);
        Log.Verbose("Reply Reader Management message {@Reply}", reply);
        return reply;
    }




    /// <summary>
    /// Communicate with the ReaderManagement WebService.
    /// Retries once if a session has expired.
    /// </summary>
    /// <param name="command">The content to send to the WebService</param>
    /// <param name="cancellationToken">Token to cancel the action</param>
    /// <param name="retrySession">True if should retry on no session error; false otherwise</param>
    /// <returns>HttpResponseMessage containing the response from the server</returns>
    private async Task<Reply?> PostReaderManagementMessage(Command command, CancellationToken cancellationToken, bool retrySession = true)
    {
        // Sends one command: HTTPS first, then the same content over HTTP on HttpRequestException.
        // On either path, error code 197 with retrySession true logs in again, gives the command a
        // new id and the new session, and sends it once more. GetSessionId passes false so its
        // login cannot recurse. Cancellation or a disposed client gives null, and other failures
        // are rethrown.
        command.Id = ++readerManagementId;

        // Try HTTPS
        if (command.ReaderDeviceMotoRfid != null)
        {
            // Reflection picks the first non-null property other than SessionId to name the
            // operation in the log. A command holding only GetCpuUsage is logged as type
            // GetCpuUsage.
            string? type = typeof(ReaderDeviceMotoRfid).GetProperties()
                .Where(prop => prop.GetValue(command.ReaderDeviceMotoRfid) != null
                               && prop.Name != "SessionId"
                ).Select(prop => prop.Name).FirstOrDefault();
            Log.Information("Send Reader Management message with id {CommandId}, type {PropertyName}, sessionId {SessionId}", command.Id, type, command.ReaderDeviceMotoRfid?.SessionId);
        }
        else if (command.ReaderDeviceEpcGlobal != null)
        {
            // EpcGlobal commands have no SessionId property, so every non-null property counts
            // here.
            string? type = typeof(ReaderDeviceEpcGlobal).GetProperties()
                .Where(prop => prop.GetValue(command.ReaderDeviceEpcGlobal) != null
                ).Select(prop => prop.Name).FirstOrDefault();
            Log.Information("Send Reader Management message with id {CommandId}, type {PropertyName}", command.Id, type);
        }

        // Serialised once here and reused as is by the HTTP fallback below.
        var message = SerializeObject(command);

        Log.Verbose("Serialized command {SerializedCommand}", message);

        StringContent content = new(message, Encoding.UTF8, "application/x-www-form-urlencoded");

        try
        {
            var result = await httpsClient.PostAsync("/control", content, cancellationToken);
            // false suppresses logging of error code 197 on this first attempt, because the retry
            // below handles it.
            var reply = await ParseReaderManagementResult(result, message, false);

            // Only commands with a ReaderDeviceMotoRfid part get the new session id. An EpcGlobal
            // command is resent unchanged, apart from its new id.
            if (reply?.Error?.CustomErrorCode?.Equals("197") == true && retrySession)
            {
                Log.Information("The session ID {SessionId} has expired", sessionId);

                // Get a new sessionId.
                sessionId = await GetSessionId(cancellationToken);

                Log.Information("Retrieved new session ID {SessionId}", sessionId);

                // Retry send the message with the new SessionId
                command.Id = ++readerManagementId;
                if (command.ReaderDeviceMotoRfid != null)
                {
                    command.ReaderDeviceMotoRfid.SessionId = sessionId;
                }

                message = SerializeObject(command);
                content = new StringContent(message, Encoding.UTF8, "application/x-www-form-urlencoded");

                result = await httpsClient.PostAsync("/control", content, cancellationToken);
                // The retry is parsed with full error logging. A second 197 is returned as is.
                return await ParseReaderManagementResult(result, message);
            }

            return reply;
        }
        catch (OperationCanceledException)
        {
            // Cancellation, whether from the token or from the client timeout, falls through to
            // the final return null.
            Log.Information("Posting a reader management message was cancelled via HTTPS");
        }
        catch (ObjectDisposedException)
        {
            Log.Information("Posting a reader management message was cancelled via HTTPS, object already disposed");
        }
        catch (HttpRequestException exception)
        {
            #region HTTP fallback

            try
            {
                var result = await httpClient.PostAsync("/control", content, cancellationToken);
                // On this path the first attempt already logs every error, including 197.
                var reply = await ParseReaderManagementResult(result, message);

                // Same session renewal as the HTTPS path, with one retry.
                if (reply?.Error?.CustomErrorCode?.Equals("197") == true && retrySession)
                {
                    // Get a new sessionId.
                    sessionId = await GetSessionId(cancellationToken);

                    // Retry send the message with the new SessionId
                    command.Id = ++readerManagementId;
                    if (command.ReaderDeviceMotoRfid != null)
                    {
                        command.ReaderDeviceMotoRfid.SessionId = sessionId;
                    }

                    message = SerializeObject(command);
                    content = new StringContent(message, Encoding.UTF8, "application/x-www-form-urlencoded");

                    result = await httpClient.PostAsync("/control", content, cancellationToken);
                    return await ParseReaderManagementResult(result, message);
                }

                return reply;
            }
            catch (OperationCanceledException)
            {
                Log.Information("Posting a reader management message was cancelled via HTTP");
            }
            catch (ObjectDisposedException)
            {
                Log.Information("Posting a reader management message was cancelled via HTTP, object already disposed");
            }
            catch (HttpRequestException ex)
            {
                // Both failures are logged, then the HTTP exception is rethrown to the caller.
                Log.Warning("Error in sending RM message via HTTPS: {HttpsMessage}", exception.Message);
                Log.Warning("Error in sending RM message via HTTP: {HttpMessage}", ex.Message);
                throw;
            }
            catch (Exception)
            {
                Log.Warning("Error in sending RM message via HTTP");
                throw;
            }

            #endregion
        }
        catch (Exception exception)
        {
            // Any other HTTPS failure, for example during deserialisation of the stream or session
            // renewal, is logged and rethrown.
            Log.Warning(exception, "Error in sending RM message via HTTPS");
            throw;
        }

        // Reached only after the cancellation or disposal catches.
        return null;
    }

    /// <summary>
    /// Retrieves the session id from the ReaderManagement web service
    /// </summary>
    /// <returns></returns>
    private async Task<string?> GetSessionId(CancellationToken cancellationToken)
    {
        // When a login is already under way, null is returned at once. The flag is cleared in
        // finally, even when the login throws.
        if (!isRetrievingSessionId)
        {
            isRetrievingSessionId = true;
            try
            {
                var username = "admin";
                var password = "change";
                // The login user depends on whether the service runs on the reader itself or
                // remotely.
                if (!RunsOnReader)
                {
                    username = "rfidadm";
                    password = "";
                }
                Log.Information("Log-in to ReaderManagement using '{UserName}' user on address {Address}", username, address);

                // No valid session exists yet, so the login command carries a fresh GUID as its
                // session id. ForceLogin asks the reader to accept the login even when a session
                // already exists.
                Command command = new()
                {
                    ReaderDeviceMotoRfid = new()
                    {
                        SessionId = Guid.NewGuid().ToString(),
                        DoLogin = new()
                        {
                            ForceLogin = "true",
                            Username = username,
                            Password = password
                        }
                    }
                };

                // retrySession is false, so an expired-session reply to the login cannot start
                // another login.
                var sessionResponse = await PostReaderManagementMessage(command, cancellationToken, false);

                var sessionId = sessionResponse?.ReaderDeviceMotoRfid?.DoLogin?.SessionId;

                // A reply that arrives after cancellation is dropped and null is returned.
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                if (String.IsNullOrEmpty(sessionId))
                {
                    Log.Warning("Null or empty SessionId for ReaderManagement");
                }
                else
                {
                    Log.Information("Logged-in to ReaderManagement with SessionId {SessionId}", sessionId);
                }
                // May be null or empty. Callers store it as is.
                return sessionId;
            }
            finally
            {
                isRetrievingSessionId = false;
            }
        }
        return null;
    }

    #region Session management

    /// <summary>
    /// Set the color of the LED
    /// </summary>
    /// <param name="color">Color of the LED</param>
    /// <param name="duration">Duration in how long it should blink (<1 = solid color)</param>
    /// <param name="blink">Should the LED blink?</param>
    /// <param name="cancellationToken">Token to cancel the operation</param>
    private async Task SetUserLed(ColorEnum color, int duration, bool blink, CancellationToken cancellationToken)
    {
        // Lower-cases the enum name, so Green is sent as "green".
        var colorString = color.ToString().ToLower();

        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                SetUserLed = new()
                {
                    LedColor = colorString,
                    Duration = duration,
                    Blink = blink
                }
            }
        };

        await PostReaderManagementMessage(command, cancellationToken);
    }

    /// <summary>
    /// Retrieve the system logs from the device
    /// </summary>
    /// <returns>The zebra system logs</returns>
    private async Task<string?> RetrieveSystemLog(CancellationToken cancellationToken)
    {
        // The filter values are sent unchanged. The returned text is SystemLogContent, or null
        // when there is no reply.
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                ViewSystemLog = new()
                {
                    FilterRules = new()
                    {
                        ApplyFilterSettings = 0,
                        MinimumSeverity = 7,
                        ProcessFilterString = "rmserver.elf,llrpserver.elf,snmpextagent.elf,RDMPAgent",
                    }
                }
            }
        };

        var systemLogResult = await PostReaderManagementMessage(command, cancellationToken);
        return systemLogResult?.ReaderDeviceMotoRfid?.ViewSystemLog?.SystemLogContent;
    }

    /// <summary>
    /// Returns the CPU part of the reply, or null when the reply or that part is missing.
    /// </summary>
    private async Task<GetCpuUsage?> GetCpuUsage(CancellationToken cancellationToken)
    {
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                GetCpuUsage = new()
            }
        };

        var cpuUsageResult = await PostReaderManagementMessage(command, cancellationToken);
        return cpuUsageResult?.ReaderDeviceMotoRfid?.GetCpuUsage;
    }

    /// <summary>
    /// Returns the RAM part of the reply, or null when the reply or that part is missing.
    /// </summary>
    private async Task<GetRamUsage?> GetRamUsage(CancellationToken cancellationToken)
    {
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                GetRamUsage = new()
            }
        };

        var ramUsageResult = await PostReaderManagementMessage(command, cancellationToken);
        return ramUsageResult?.ReaderDeviceMotoRfid?.GetRamUsage;
    }

    #endregion

    #region RFID functions

    /// <summary>
    /// Supplies host name, port count, serial number and software version to GetReaderInformation.
    /// </summary>
    private async Task<GetReaderDetails?> GetReaderDetails(CancellationToken cancellationToken)
    {
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                GetReaderDetails = new()
            }
        };

        var readerDetailResponse = await PostReaderManagementMessage(command, cancellationToken);

        return readerDetailResponse?.ReaderDeviceMotoRfid?.GetReaderDetails;
    }

    /// <summary>
    /// An EpcGlobal command with no session id. Session renewal in PostReaderManagementMessage
    /// cannot change it.
    /// </summary>
    private async Task<GetNtpServers?> GetNtpServers(CancellationToken cancellationToken)
    {
        Command command = new()
        {
            ReaderDeviceEpcGlobal = new()
            {
                GetNtpServers = new()
            }
        };

        var ntpServersResponse = await PostReaderManagementMessage(command, cancellationToken);

        return ntpServersResponse?.ReaderDeviceEpcGlobal?.GetNtpServers;
    }

    /// <summary>
    /// Get the network interface settings of the ethernet interface
    /// </summary>
    /// <returns>The network interface settings</returns>
    private async Task<GetNetworkInterfaceSettings?> GetNetworkInterfaceSettings(CancellationToken cancellationToken)
    {
        // Only the interface named "ETH" is queried. GetReaderInformation takes the MAC address
        // from it.
        const string @interface = "ETH";
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                GetNetworkInterfaceSettings = new()
                {
                    Interface = @interface
                }
            }
        };

        var networkResponse = await PostReaderManagementMessage(command, cancellationToken);
        return networkResponse?.ReaderDeviceMotoRfid?.GetNetworkInterfaceSettings;
    }

    /// <summary>
    /// Gets the list of supported RFID regions
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<GetSupportedRegionListReturnValue?> GetSupportedRegionList(CancellationToken cancellationToken)
    {
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                GetSupportedRegionList = new()
            }
        };

        var region = await PostReaderManagementMessage(command, cancellationToken);

        // A list of region names. GetReaderInformation asks for the standards of each one.
        return region?.ReaderDeviceMotoRfid?.GetSupportedRegionList?.ReturnValue;
    }

    /// <summary>
    /// Gets the active RFID region
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<ActiveRegionReturnValue?> GetActiveRegion(CancellationToken cancellationToken)
    {
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                GetActiveRegion = new()
            }
        };

        var region = await PostReaderManagementMessage(command, cancellationToken);

        // Both Connect-time logging and ApplySettings read the StandardName and ChannelsUsedList
        // of this value.
        return region?.ReaderDeviceMotoRfid?.GetActiveRegion.ReturnValue;
    }

    /// <summary>
    /// Sets the active RFID region
    /// </summary>
    private async Task<ActiveRegionReturnValue?> SetActiveRegion(ActiveRegionReturnValue activeRegion, CancellationToken cancellationToken)
    {
        // The socket-closure count restarts at zero here, before the region is changed.
        socketClosedCount = 0;

        // Order: discard unrelated pending changes, set the region, read it back for the log, then
        // save. The saved config therefore holds the region change and nothing left over.
        await IfConfigHasChangedDiscardChanges(cancellationToken);
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                SetActiveRegion = activeRegion
            }
        };

        Log.Information("Requested setting channels {@ChannelsUsed}", activeRegion.ChannelsUsedList);
        var setActiveRegionReply = await PostReaderManagementMessage(command, cancellationToken);

        // Check result
        var newActiveRegion = await GetActiveRegion(cancellationToken);

        // The read-back only goes to the log. It does not decide the return value.
        if (newActiveRegion != null)
            Log.Information("After setting channels Region: {Region} ({Standard}), Channels: {@ChannelsUsed}",
                newActiveRegion.RegionName, newActiveRegion.StandardName, newActiveRegion.ChannelsUsedList);
        else
            Log.Warning("Something went wrong trying to retrieve action settings");

        await IfConfigHasChangedSaveChanges(cancellationToken);

        // ApplySettings treats a null result as a failed region change.
        return setActiveRegionReply?.ReaderDeviceMotoRfid?.SetActiveRegion;
    }

    /// <summary>
    /// Gets the standards of an RFID region
    /// </summary>
    private async Task<GetRegionStandardListReturnValue?> GetRegionStandardList(string regionName, CancellationToken cancellationToken)
    {
        // RequestChannelList makes the reply include ChannelsSupported, which ApplySettings splits
        // on commas.
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                GetRegionStandardList = new()
                {
                    RegionName = regionName,
                    RequestChannelList = true
                }
            }
        };

        var regionHopInfo = await PostReaderManagementMessage(command, cancellationToken);

        return regionHopInfo?.ReaderDeviceMotoRfid?.GetRegionStandardList?.ReturnValue;
    }

    #endregion

    /// <summary>
    /// Get the reader information
    /// </summary>
    /// <param name="cancellationToken">Token to cancel the operation</param>
    /// <returns>The reader information</returns>
    private async Task<ReaderInformation> GetReaderInformation(CancellationToken cancellationToken)
    {
        // Get product information
        var details = await GetReaderDetails(cancellationToken);

        // Get network setting like mac address
        var networkSettings = await GetNetworkInterfaceSettings(cancellationToken);

        // Get supported regions
        var supportedRegionList = await GetSupportedRegionList(cancellationToken);
        // Four queries run in sequence: details, ETH network settings, supported regions and the
        // active region. The region table is rebuilt only when the software version is not
        // "3.1.12". Otherwise regulationRegionStandards and the supported regulations keep what
        // they held before.
        Log.Information("Supported regions {@SupportedRegions}", supportedRegionList?.ReturnValueList?.Values);

        // Check active region
        var activeRegion = await GetActiveRegion(cancellationToken);
        Log.Information("Active region {@ActiveRegion}", activeRegion);

        if (details?.SoftwareVersion != "3.1.12")
        {
            // Get supported channels per supported region
            var supportedStandards = new List<ActiveRegionReturnValue>();
            if (supportedRegionList?.ReturnValueList?.Values != null)
            {
                foreach (var supportedRegion in supportedRegionList.ReturnValueList.Values)
                {
                    // One request per region, in the order the reader lists them. A standard name
                    // that appears under two regions keeps the first region, because later
                    // duplicates are filtered out by name.
                    var regionStandardListReturnValue = await GetRegionStandardList(supportedRegion, cancellationToken);

                    if (regionStandardListReturnValue?.ReturnValueList?.Values != null)
                        foreach (var supportedStandard in regionStandardListReturnValue.ReturnValueList.Values
                                     .Select(regionStandardListValue => regionStandardListValue.StandardName)
                                     .Where(standardName => !supportedStandards.Select(t => t.StandardName).Contains(standardName)))
                        {
                            supportedStandards.Add(new ActiveRegionReturnValue() { RegionName = supportedRegion, StandardName = supportedStandard });
                        }

                    // Print all regions
                    if (regionStandardListReturnValue?.ReturnValueList?.Values != null)
                    {
                        foreach (var standard in regionStandardListReturnValue.ReturnValueList.Values)
                        {
                            Log.Information("  Standard {@Standard}", standard);
                        }

                        Log.Information("Region {Region} with supported standards: {@SupportedStandards}", supportedRegion,
                            regionStandardListReturnValue.ReturnValueList.Values.Select(s => s.StandardName));
                    }
                }
            }

            // Set supported capabilities
            RfidCapabilities.SupportedFrequencyRegulations = [];
            // Both lists are cleared before filling, so repeated connects do not pile up entries.
            regulationRegionStandards = [];
            foreach (var supportedStandard in supportedStandards)
            {
                // Each known standard name adds a pair and marks its regulation as supported. For
                // example, a standard "Egypt" adds (Etsi302208_865, Egypt). Many names feed that
                // same regulation, and ApplySettings uses whichever was added first.
                switch (supportedStandard.StandardName)
                {
                    case "EU 302.208":
                    case "Egypt":
                    case "Cambodia":
                    case "Hong Kong-A":
                    case "New Zealand":
                    case "Jordan":
                    case "Laos-A":
                    case "Turkey":
                    case "Nigeria":
                    case "Ukraine":
                    case "Saudi Arabia":
                    case "South Africa":
                    case "UAE":
                    case "SANS/EN 302.208":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Etsi302208_865, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Etsi302208_865);
                        break;
                    case "Costa Rica":
                    case "Canada":
                    case "Mexico":
                    case "Argentina":
                    case "US FCC 15":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.FccSection15_247_B, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.FccSection15_247_B);
                        break;
                    case "Australia":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Australia_920_HighPower, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Australia_920_HighPower);
                        break;
                    case "Bangladesh":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Bangladesh_925, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Bangladesh_925);
                        break;
                    case "Brazil":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Brazil_902, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Brazil_902);
                        break;
                    case "Chile":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Chile_913_HighPower, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Chile_913_HighPower);
                        break;
                    case "China":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.China_920, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.China_920);
                        break;
                    case "Colombia":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Colombia_915, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Colombia_915);
                        break;
                    case "EU Plus 900M 2 Channels":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Etsi302208_916_2Channel, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Etsi302208_916_2Channel);
                        break;
                    case "EU Plus 900M 3 Channels":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Etsi302208_916_3Channel, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Etsi302208_916_3Channel);
                        break;
                    case "Ghana-A":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Ghana_866, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Ghana_866);
                        break;
                    case "Ghana-B":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Ghana_920, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Ghana_920);
                        break;
                    case "Hong Kong-B":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.HongKong_920, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.HongKong_920);
                        break;
                    case "India":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.India_865_3Channels_Zebra, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.India_865_3Channels_Zebra);
                        break;
                    case "Indonesia":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Indonesia_923, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Indonesia_923);
                        break;
                    case "Korea":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Korea_923_HighPower, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Korea_923_HighPower);
                        break;
                    case "Laos-B":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Laos_923, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Laos_923);
                        break;
                    case "Malaysia":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Malaysia_919, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Malaysia_919);
                        break;
                    case "Morocco":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Morocco_865_HighPower, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Morocco_865_HighPower);
                        break;
                    case "New Zealand-B":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.NewZealand_920, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.NewZealand_920);
                        break;
                    case "Peru":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Peru_915, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Peru_915);
                        break;
                    case "Philippines":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Philippines_918, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Philippines_918);
                        break;
                    case "Singapore":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Singapore_920_HighPower, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Singapore_920_HighPower);
                        break;
                    case "FCC15 FHSS":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.SouthAfrica_916, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.SouthAfrica_916);
                        break;
                    case "Taiwan":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Taiwan_922, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Taiwan_922);
                        break;
                    case "Venezuela":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Venezuela_922, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Venezuela_922);
                        break;
                    case "Vietnam":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Vietnam_918, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Vietnam_918);
                        break;
                    case "Vietnam-B":
                        regulationRegionStandards.Add(new Tuple<FrequencyRegulationEnum, ActiveRegionReturnValue>(FrequencyRegulationEnum.Vietnam_920, supportedStandard));
                        RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Vietnam_920);
                        break;
                    // These standards are logged and get no pair, so no regulation can select
                    // them.
                    case "US FCC A":
                    case "US FCC B":
                    case "US FCC C":
                    case "US FCC Custom":
                        // We do not support this (currently)
                        Log.Information("Custom FCC region {SupportedStandard} not implemented", supportedStandard);
                        break;
                    // These standards get no pair and no log entry.
                    case "Russia":
                    case "Russia Plus 900M 3 Channels":
                        // Not clear what the proper settings are for these standards
                        break;
                    // Unknown names are logged as warnings and cannot be selected.
                    default:
                        Log.Warning("Unknown supported standard: {SupportedStandard}", supportedStandard);
                        break;
                }
            }
        }

        // Cancellation is checked once, after all queries. Connect reports the
        // OperationCanceledException as a cancelled connect.
        cancellationToken.ThrowIfCancellationRequested();

        // The reader information is built from the details and the MAC address of the ETH
        // interface.
        return new(details?.HostName, details?.NumPorts, networkSettings!.MacAddress, details?.SerialNumber, details?.SoftwareVersion);
    }

    /// <summary>
    /// Sets the NTP server to which the device need to sync too
    /// </summary>
    /// <param name="server">New ntp server</param>
    private async Task SetNtpServer(string server, CancellationToken cancellationToken)
    {
        // Sends a single server. The change stays pending until IfConfigHasChangedSaveChanges,
        // which Connect calls right after.
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                SetNtpConfig = new()
                {
                    Server = server
                }
            }
        };

        await PostReaderManagementMessage(command, cancellationToken);
    }

    /// <summary>
    /// Allows auto starting of the application when the system boots
    /// </summary>
    private async Task SetAutostartApplication(string appName, bool autostart, CancellationToken cancellationToken)
    {
        // Posted on its own, with no save step after it in Connect.
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                AutostartUserApp = new()
                {
                    AppName = appName,
                    Autostart = autostart,
                }
            }
        };

        await PostReaderManagementMessage(command, cancellationToken);
    }

    /// <summary>
    /// Saves config changes if there are changes
    /// </summary>
    /// <param name="cancellationToken">Token to cancel the action</param>
    private async Task IfConfigHasChangedSaveChanges(CancellationToken cancellationToken)
    {
        // GetValueOrDefault treats a missing flag as unchanged, so nothing is saved and "Config
        // has not changed" is logged.
        var hasConfigChanged = await HasConfigChanged(cancellationToken);
        if (hasConfigChanged!.ConfigChanged.GetValueOrDefault())
        {
            Log.Information("Config has changed, saving (this can take more than 10 seconds)...");

            await SaveConfigChanges(cancellationToken);

            Log.Information("Config changes have been saved");
        }
        else
        {
            Log.Information("Config has not changed");
        }
    }

    /// <summary>
    /// Discards config changes
    /// </summary>
    private async Task IfConfigHasChangedDiscardChanges(CancellationToken cancellationToken)
    {
        // Discards only when the reply says true. A null reply or a null flag does nothing.
        var hasConfigChanged = await HasConfigChanged(cancellationToken);
        if (hasConfigChanged?.ConfigChanged == true)
        {
            Log.Information("Config has changed, discarding...");

            await DiscardConfigChanges(cancellationToken);

            Log.Information("Config changes have been discarded");
        }
    }

    /// <summary>
    /// Returns the HasConfigChanged part of the reply. The two helpers above read its ConfigChanged
    /// flag.
    /// </summary>
    private async Task<HasConfigChanged?> HasConfigChanged(CancellationToken cancellationToken)
    {
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                HasConfigChanged = new()
            }
        };

        var reply = await PostReaderManagementMessage(command, cancellationToken);

        return reply?.ReaderDeviceMotoRfid?.HasConfigChanged;
    }

    /// <summary>
    /// Drops pending changes on the reader. Errors are logged by ParseReaderManagementResult and
    /// the reply is ignored.
    /// </summary>
    private async Task DiscardConfigChanges(CancellationToken cancellationToken)
    {
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                DiscardConfigChanges = new()
            }
        };

        await PostReaderManagementMessage(command, cancellationToken);
    }

    /// <summary>
    /// Commits pending changes. Errors are logged by ParseReaderManagementResult and the reply is
    /// ignored.
    /// </summary>
    private async Task SaveConfigChanges(CancellationToken cancellationToken)
    {
        Command command = new()
        {
            ReaderDeviceMotoRfid = new()
            {
                SessionId = sessionId,
                SaveConfigChanges = new()
            }
        };

        await PostReaderManagementMessage(command, cancellationToken);
    }

    /// <summary>
    /// Serialize the object to a XML format
    /// </summary>
    /// <param name="toSerialize">The object to serialize</param>
    /// <typeparam name="T">The type of the object</typeparam>
    /// <returns>The serialized string</returns>
    [SuppressMessage("Security", "CA5369:Use XmlReader For Deserialize", Justification = "This object will never have external data")]
    [SuppressMessage("Security", "CA5370:Use XmlReader For Validate", Justification = "")]
    private string SerializeObject<T>(T toSerialize)
    {
        // Uses the runtime type, so the serializer matches the object passed in. The object must
        // not be null.
        XmlSerializer xmlSerializer = new(toSerialize!.GetType());
        XmlSerializerNamespaces namespaces = new();
        // Declares four fixed prefixes so the XML uses xsi, epcglobal, rm and motorm instead of
        // generated ones.
        namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
        namespaces.Add("epcglobal", "urn:epcglobal:xsd:1");
        namespaces.Add("rm", "urn:epcglobal:rm:xsd:1");
        namespaces.Add("motorm", "urn:motorfid:rm:xsd:1");
        using StringWriter textWriter = new Utf8StringWriter();
        // Writes through Utf8StringWriter, and the whole document is returned as one string.
        xmlSerializer.Serialize(textWriter, toSerialize, namespaces);
        return textWriter.ToString();
    }

    /// <summary>
    /// Replaces the report spec's custom extension list with a single selector that turns phase
    /// reporting on. ProcessTagReportData reads the matching phase parameter back.
    /// </summary>
    internal override RoSpecParameter GetRoSpecParameter(uint roSpecId, SettingsRoot? settings)
    {
        var roSpec = base.GetRoSpecParameter(roSpecId, settings);
        roSpec.RoReportSpec.CustomExtensionPointList =
        [
            new MotoTagReportContentSelector()
            {
                EnablePhase = true
            }
        ];

        return roSpec;
    }

    [SuppressMessage("Major Bug", "S3458:Empty case clauses should be combined")]
    internal override RfidAccessResultParameters ConvertOpSpecResultToAction(ReadPointObservation? observation,
        string? triggerId, LlrpParameter opSpecResult)
    {
        // The base converts the standard results. Only when it returns null is the authenticate
        // result handled here.
        var result = base.ConvertOpSpecResultToAction(observation, triggerId, opSpecResult);

        // Return if base did the work
        if (result != null) return result;

        result = new()
        {
            AccessedEpc = observation?.Epc
        };

        // MotoC1G2AuthenticateOpSpecResultParameter
        if (opSpecResult is MotoC1G2AuthenticateOpSpecResultParameter authenticateOpSpecResult)
        {
            result.Operation = RfidAccessOperationType.Authenticate;
            // The tag response is stored as a hex string.
            result.AuthenticationResponse = authenticateOpSpecResult.Response.ToHexString();

            // Reader result codes map to access result types. Any code not listed becomes Unknown.
            // Result types other than authenticate lead to the null return at the end.
            result.Result = authenticateOpSpecResult.Result switch
            {
                ZebraAuthenticateResultTypeEnum.Success => RfidAccessResultType.Success,
                ZebraAuthenticateResultTypeEnum.InsufficientPower => RfidAccessResultType.TagInsufficientPowerError,
                ZebraAuthenticateResultTypeEnum.NonSpecificTagError => RfidAccessResultType.TagNonSpecificError,
                ZebraAuthenticateResultTypeEnum.NoResponseFromTag => RfidAccessResultType.ReaderNoResponseFromTagError,
                ZebraAuthenticateResultTypeEnum.NonSpecificReaderError => RfidAccessResultType.ReaderNonSpecificError,
                _ => RfidAccessResultType.Unknown
            };

            return result;
        }

        // Return unknown
        return null!;
    }

    /// <summary>
    /// Null settings give null. A base list without AiSpec entries is returned unchanged.
    /// </summary>
    internal override List<LlrpParameter> GetListOfSpecParameters(SettingsRoot? settingsRoot)
    {
        if (settingsRoot == null)
        {
            return null!;
        }

        var target = settingsRoot.Rfid?.Target;

        var listOfSpecParameters = base.GetListOfSpecParameters(settingsRoot);

        var aiSpecParameters = listOfSpecParameters?.Where(p => p is AiSpecParameter).Cast<AiSpecParameter>().ToList();
        if (aiSpecParameters == null)
        {
            return listOfSpecParameters!;
        }

        #region Set Moto antenna config

        // Every C1G2 inventory command in every AiSpec, inventory spec and antenna config gets its
        // custom extension list replaced. A/B flip is turned on only when the target is Ab, and
        // each antenna stops after 2 inventory cycles.
        aiSpecParameters.ForEach(p => p.InventoryParameterSpecs?.ForEach(i => i.AntennaConfiguration?.ForEach(a =>
        {
            a.AirProtocolInventoryCommandSettings?.ForEach(c =>
            {
                if (c is C1G2InventoryCommandParameter inventoryCommand)
                {
                    inventoryCommand.CustomExtensionPointList =
                    [
                        new MotoAntennaConfigParameter()
                        {
                            MotoAntennaQueryConfig = new MotoAntennaQueryConfigParameter()
                            {
                                EnableABFlip = target == HarmonyCommon.Models.Settings.Target.Ab,
                            },
                            MotoAntennaStopCondition = new MotoAntennaStopConditionParameter()
                            {
                                AntennaStopTrigger = ZebraAntennaStopTriggerEnum.NumberInventoryCyles,
                                AntennaStopConditionValue = 2,
                            }
                        }
                    ];
                }
            });
        })));

        #endregion

        return listOfSpecParameters!;
    }

    internal override List<LlrpParameter> GetOpSpecParameters(RfidAccessParameters rfidAccessParameters)
    {
        // Ids continue from the base list. With 2 base parameters, the authenticate op spec gets
        // id 3.
        var parameters = base.GetOpSpecParameters(rfidAccessParameters);

        // Start with 1, because Moto Read and Moto write are also counted as OpSpec to count
        ushort opSpecId = (ushort)(parameters.Count + 1);

        if (rfidAccessParameters.Authenticate != null)
        {
            var authenticateParameters = rfidAccessParameters.Authenticate;

            // With Authenticate set, both AccessPassword and Message must be present. They are
            // converted with ToUInt and ToWordList.
            parameters.Add(new MotoC1G2AuthenticateParameter()
            {
                OpSpecId = opSpecId,
                AccessPassword = rfidAccessParameters.AccessPassword!.ToUInt(),
                SendRep = authenticateParameters.SendResponse == RfidAuthenticateSendResponseEnum.Send,
                IncRepLen = authenticateParameters.IncludeReplyLength,
                Csi = authenticateParameters.CryptoSuite,
                Message = authenticateParameters.Message!.ToWordList()
            });
        }

        return parameters;
    }

    internal override List<LlrpParameter> GetOpSpecResultList(TagReportDataParameter tagReportData)
    {
        var opSpecResults = base.GetOpSpecResultList(tagReportData);

        // Only the first authenticate result in the custom extension list is added to the base
        // results.
        var authenticate =
            tagReportData.CustomExtensionPointList?.FirstOrDefault(p => p is MotoC1G2AuthenticateOpSpecResultParameter);
        if (authenticate is MotoC1G2AuthenticateOpSpecResultParameter)
        {
            opSpecResults.Add(authenticate);
        }

        return opSpecResults;
    }

    internal override ReadPointObservation ProcessTagReportData(TagReportDataParameter tagReportData)
    {
        var observation = base.ProcessTagReportData(tagReportData);

        // The phase is copied only when the base produced an observation and the report carries a
        // phase parameter, which GetRoSpecParameter asks for.
        if (observation != null && tagReportData.CustomExtensionPointList?.FirstOrDefault(p => p is MotoTagPhaseParameter) is MotoTagPhaseParameter tagPhaseParameter)
        {
            observation.Phase = tagPhaseParameter.PhaseAngleInRadians;
        }

        return observation;
    }

    internal override void OnReaderEventNotificationReceivedHandler(ReaderEventNotificationMessage readerEventNotificationMessage)
    {
        // The base runs first. The LED refresh below covers only RoSpec events, and a null event
        // list ends the method here.
        base.OnReaderEventNotificationReceivedHandler(readerEventNotificationMessage);

        if (readerEventNotificationMessage.ReaderEventNotificationData?.Events == null)
        {
            return;
        }

        foreach (var roSpecEventParameter in readerEventNotificationMessage.ReaderEventNotificationData.Events
                     .Where(e => e != null).OfType<RoSpecEventParameter>())
        {
            Log.Information("Updating status LED because of {Reason}", roSpecEventParameter.EventType);
            // Each RoSpec event starts its own LED refresh without waiting. UpdateStatusLed skips
            // the request when the state has not changed.
            UpdateStatusLed().SafeFireAndForget((Exception ex) => { Log.Error(ex, "Exception in UpdateStatusLed"); });
        }
    }

    private T DeserialiseToObject<T>(Stream stream)
    {
        var xmlSerializer = new XmlSerializer(typeof(T));

        // DTD processing is prohibited and no resolver is set, so no external entities are fetched
        // while parsing replies.
        using var xmlReader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
        return (T)xmlSerializer.Deserialize(xmlReader)!;
    }

    /// <summary>
    /// Stores the flag before refreshing the LED, so the refresh uses the new state. Failures other
    /// than cancellation propagate from UpdateStatusLed to the caller.
    /// </summary>
    public async Task SetBackendConnectionState(bool connected)
    {
        Log.Information("Updating status LED because backend connection state has changed to {Connected}...", connected);

        backendConnected = connected;
        await UpdateStatusLed();

        Log.Information("Status LED updated because of backend connection state has changed");
    }

    public async Task NtpSynchronisedCheck()
    {
        // Runs only on the reader itself and not on firmware "3.1.12". In other cases the method
        // returns without raising the event.
        if (readerFirmwareVersion != "3.1.12" && RunsOnReader)
        {
            // One 8 second limit covers both the NTP server query and the local ntpq call.
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(8));
            try
            {
                // Get the current time server
                var currentNtpServer = await GetNtpServers(cts.Token);

                var ntpServerList = currentNtpServer?.ReturnValue?.ReturnValueList?.Values;

                var result = await LinuxProcesses<ZebraFxPeripheralService>.ExecuteNtpQ("/usr/sbin", cts.Token);
                // Raised even when the server list is null. Exceptions from either query propagate
                // after the token source is cleaned up.
                OnNtpInformationChanged?.Invoke(ntpServerList, result);
            }
            finally
            {
                cts.Cancel();
                cts.Dispose();
            }
        }
    }
}
