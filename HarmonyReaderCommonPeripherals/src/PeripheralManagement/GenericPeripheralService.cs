/*
 * Base for peripheral services that keeps one connection to a device alive through an optional
 * transport and reconfigures it. Run is the driver. It loops until its token is cancelled, calls
 * the overridable Connect whenever ConnectionState is not Connected, waits five seconds between
 * passes, and disconnects on the way out. ConnectionState is the state shared by Run, Disconnect
 * and derived classes, and every change is announced through OnConnectionStateChange. A transport
 * error raised while connected starts an asynchronous Disconnect, and the next Run pass then
 * reconnects. For services that also implement the RFID interface, SetNewSettings pauses reading
 * around ApplySettings and restarts it for continuous mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using HarmonyCommon.Constants;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Models;
using HarmonyReaderCommon.Transport;
using ILogger = Serilog.ILogger;
using Log = Serilog.Log;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement;

public abstract class GenericPeripheralService : IAsyncDisposable
{
    private static readonly ILogger Log = Serilog.Log.ForContext<GenericPeripheralService>();

    /// <summary>
    /// Loopback address that RunsOnReader compares against the transport parameters to tell whether
    /// the peripheral is reached on the same machine.
    /// </summary>
    public const string HostnameLocal = "127.0.0.1";
    
    protected readonly ITransport? Transport;
    private ConnectionStateEnum connectionState;
    
    /// <summary>
    /// Set by Run to its own token so derived classes can tie later I/O to the service's lifetime;
    /// it is the default token until Run starts.
    /// </summary>
    protected CancellationToken RunCancellationToken;
    
    /// <summary>
    /// Token source of the public Disconnect call in progress, if any; TransportOnError cancels it
    /// before starting its own disconnect.
    /// </summary>
    private CancellationTokenSource? disconnectCancellationTokenSource;

    
    /// <summary>
    /// Last settings passed to ApplyAndSetSettings; null until the first call.
    /// </summary>
    protected SettingsRoot? Settings ;

    public ConnectionStateEnum ConnectionState
    {
        get => connectionState;
        // Logs every assignment but raises OnConnectionStateChange only when the value actually
        // changes, so assigning Connecting twice notifies once.
        set
        {
            Log.Information("Setting connection state to {ConnectionState} for {Name}...", value, this.GetType().Name);
            if (connectionState == value)
                return;

            connectionState = value;
            OnConnectionStateChangeInvokeWithExceptionHandler(value);
            Log.Information("Connection state set to {ConnectionState} for {Name}", value, this.GetType().Name);
        }
    }
    
    protected bool RunsOnReader => Transport!.TransportParameters is
                                       EthernetTcpTransportParameters ethernetTcpTransportParameters &&
                                       ethernetTcpTransportParameters.Address == HostnameLocal
                                   || Transport!.TransportParameters is
                                       WebSocketTransportParameters webSocketTransportParameters &&
                                       webSocketTransportParameters.Address == HostnameLocal;
    
    internal string NtpServer { get; }
    public event Action<ConnectionStateEnum>? OnConnectionStateChange;
    
    protected GenericPeripheralService(ITransport? transport)
    {
        // Captured once at construction and not re-read later.
        NtpServer = DeviceOptions.NtpServer;
        Transport = transport;
        Log.Information("Service started with transport {Transport}", transport);
    }
    
    /// <summary>
    /// Orders a settings change so RFID reading is stopped while settings are applied: stop, wait,
    /// adjust the regulation, apply, then restart only when the new mode is Continuous. If reading
    /// was on and the new mode is not Continuous, it stays stopped.
    /// </summary>
    public async Task SetNewSettings(SettingsRoot settings)
    {
        if (this is IPeripheralRfidInterface peripheral)
        {
            if (peripheral.RfidEnabled)
            {
                Log.Information("Stopping RFID...");
                await peripheral.RfidStopReading();

                // Waits at most 500 ms for the peripheral to report reading disabled. The local
                // handler cancels the delay early, and the ContinueWith absorbs that cancellation
                // so no exception escapes. The handler is attached only after RfidStopReading
                // completes, so a report raised during that call is not seen and the full 500 ms
                // elapses.
                var stopReadingCancellationTokenSource = new CancellationTokenSource();
                peripheral.OnRfidEnabledChanged += StoppingReading;
                await Task.Delay(500, stopReadingCancellationTokenSource.Token)
                    .ContinueWith(_ => { }, CancellationToken.None);
                // Detached so this one-off handler does not stay on the peripheral across calls.
                peripheral.OnRfidEnabledChanged -= StoppingReading;

                void StoppingReading(DateTime timestamp, RfidEnabledParameters rfidEnabledParameters)
                {
                    if (!rfidEnabledParameters.Enabled)
                        stopReadingCancellationTokenSource.Cancel();
                }
            }
            
            // Settings are corrected in place before they are applied, so the caller's object ends
            // up holding a regulation the device lists as supported.
            DetermineFrequencyRegulationSettings(settings, peripheral.RfidCapabilities?.SupportedFrequencyRegulations);
        }
        
        await ApplyAndSetSettings(settings);
        

        if (this is IPeripheralRfidInterface peripheralRfidInterface)
        {
            if (settings?.Rfid?.Mode == Mode.Continuous)
            {
                Log.Information("Starting RFID...");
                await peripheralRfidInterface.RfidStartReading();
            }
        }
    }

    /// <summary>
    /// Stores the settings before applying them, so Settings already holds the new value while
    /// ApplySettings runs and keeps it even if ApplySettings throws.
    /// </summary>
    public async Task ApplyAndSetSettings(SettingsRoot settings)
    {
        Settings = settings;
        await ApplySettings(settings);
    }

    /// <summary>
    /// Hook for derived services to push settings to the device; the base does nothing.
    /// </summary>
    public virtual Task ApplySettings(SettingsRoot settings)
    {
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Keeps a failing subscriber from breaking whatever code set ConnectionState, such as the Run
    /// loop.
    /// </summary>
    private void OnConnectionStateChangeInvokeWithExceptionHandler(ConnectionStateEnum value)
    {
        try
        {
            OnConnectionStateChange?.Invoke(value);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Error in invoking 'OnConnectionStateChange'");
        }
    }
    
    /// <summary>
    /// Reconnect loop that returns after cancellation or after an unexpected error, which the outer
    /// handlers log before the final disconnect.
    /// </summary>
    public virtual async Task Run(CancellationToken cancellationToken)
    {
        Log.Information("Starting connection with peripheral");
        RunCancellationToken = cancellationToken;
        var connectionTries = 0;

        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // While connected, a pass only waits. A lost connection is therefore noticed
                    // only when ConnectionState is changed elsewhere, for example by Disconnect
                    // after a transport error.
                    if (ConnectionState != ConnectionStateEnum.Connected)
                    {
                        Log.Information("Currently not connected, connecting...");
                        ConnectionState = ConnectionStateEnum.Connecting;
                        var connected = await Connect(cancellationToken);
                        if (connected)
                        {
                            ConnectionState = ConnectionStateEnum.Connected;
                            connectionTries = 0;
                        }
                        else
                        {
                            ConnectionState = ConnectionStateEnum.Disconnected;
                            if (cancellationToken.IsCancellationRequested)
                            {
                                Log.Information("Reader did not connect due to cancellation");
                                break;
                            }

                            // connectionTries resets only after a successful connect. From the
                            // 11th consecutive failure onward, every failed pass therefore reboots
                            // services that implement the reboot interface.
                            connectionTries++;
                            Log.Information("Connection not established after try {ConnectionTries}, will be tried again after time-out", connectionTries);
                            if (connectionTries > 10)
                            {
                                if (this is IPeripheralRebootInterface peripheralRebootInterface)
                                {
                                    Log.Information("Connection tries exhausted, rebooting...");
                                    await peripheralRebootInterface.Reboot();
                                }
                            }

                            if (Transport != null)
                            {
                                var disconnectCancellationToken =
                                    new CancellationTokenSource(TimeSpan.FromSeconds(5))
                                        .Token; //ensure transport is disconnected before reconnecting (or disconnect could a long timeout if not done before)
                                await Transport.Disconnect(disconnectCancellationToken);
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so the outer handler ends the loop instead of this pass retrying.
                    Log.Information("Connecting to reader was canceled");
                    throw;
                }
                catch (Exception ex)
                {
                    // Other failures, including exceptions from Connect or Reboot, are logged, and
                    // the loop continues after the usual wait.
                    Log.Error(ex, "Error in connecting to reader");

                    if (Transport != null)
                    {
                        var disconnectCancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(5))
                            .Token; //ensure transport is disconnected before reconnecting (or disconnect could a long timeout if not done before)
                        await Transport.Disconnect(disconnectCancellationToken);
                    }
                }

                try
                {
                    // Five-second pause between passes, both while connected and after failures;
                    // cancellation here is swallowed and handled by the check below.
                    await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    Log.Information("Waiting in run canceled");
                }

                if (cancellationToken.IsCancellationRequested)
                    break;
            }
        }
        catch (OperationCanceledException)
        {
            Log.Information("Running reader canceled");
        }
        catch (Exception e)
        {
            Log.Error(e, "Error in having connection with reader");
        }
        
        // Graceful disconnect before closing...
        if (connectionState == ConnectionStateEnum.Connected)
        {
            Log.Information("Disconnecting peripheral...");
            await Disconnect();
            
            Log.Information("Peripheral disconnected");
        }
        else
        {
            if (Transport is { IsConnected: true })
            {
                Log.Information("Disconnecting transport...");
                var disconnectCancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(5)).Token;
                await Transport.Disconnect(disconnectCancellationToken);
                
                Log.Information("Transport disconnected");
            }
        }


        Log.Information("Running ended");
    }
    
    /// <summary>
    /// Returns true when there is no transport, so transport-less services count as connected at
    /// once. The error handler is attached only after the transport opens, and Disconnect detaches
    /// it.
    /// </summary>
    protected virtual async Task<bool> Connect(CancellationToken cancellationToken)
    {
        if (Transport != null)
        {
            if (!await Transport.Connect(cancellationToken))
                return false;
            
            Log.Information("Connection with transport has been opened");
            Transport.OnError += TransportOnError;
        }
        
        return true;
    }
    
    /// <summary>
    /// Public disconnect with a five-second limit; errors are logged, not thrown. Its token source
    /// is published in the field so TransportOnError can cancel it.
    /// </summary>
    public async Task Disconnect()
    {
        var cancellationTokenSource = disconnectCancellationTokenSource =
            new CancellationTokenSource(TimeSpan.FromSeconds(5));
        try
        {
            await Disconnect(cancellationTokenSource.Token);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception in Disconnect");
        }
        finally
        {
            // Clears the field only if it still points at this call's source, so a newer
            // Disconnect that replaced it keeps its entry.
            Interlocked.CompareExchange(ref disconnectCancellationTokenSource, null, cancellationTokenSource);
            cancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Ends with ConnectionState set to Disconnected even when closing the transport fails, which
    /// lets the next Run pass reconnect.
    /// </summary>
    protected virtual async Task Disconnect(CancellationToken cancellationToken)
    {
        if (Transport != null)
        {
            Transport.OnError -= TransportOnError;
            try
            {
                await Transport.Disconnect(cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception in Transport.Disconnect");
            }
        }
        
        ConnectionState = ConnectionStateEnum.Disconnected;
    }

    /// <summary>
    /// Handles the transport's error event. It cancels any public Disconnect already running, then
    /// starts its own disconnect with a fresh five-second token without waiting for it; failures
    /// are only logged.
    /// </summary>
    private void TransportOnError()
    {
        var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        disconnectCancellationTokenSource?.Cancel();
        
        Disconnect(cancellationTokenSource.Token)
            .SafeFireAndForget(ex => Log.Error(ex, "Exception in Disconnect"));

    }

    /// <summary>
    /// Clamps the requested power into the capability range. Missing capabilities or bounds leave
    /// the value unchanged, since any comparison with a null decimal? is false. Example: with a
    /// range of 10.0 to 30.0 dBm, a request of 31.5 gives 30.0, a request of 5 gives 10.0, and 20
    /// stays 20.
    /// </summary>
    protected static decimal ValidateOutputPower(RfidCapabilities? rfidCapabilities, decimal requestedOutputPower)
    {
        decimal? minimumOutputPower = rfidCapabilities?.MinimumOutputPowerInDbm;
        decimal? maximumOutputPower = rfidCapabilities?.MaximumOutputPowerInDbm;

        if (requestedOutputPower > maximumOutputPower)
        {
            Log.Information(
                "The requested output power ({RequestedOutputPower:N1} dBm) is more than the maximum output power ({MaximumOutputPower:N1} dBm) of the reader",
                requestedOutputPower, maximumOutputPower);
            return maximumOutputPower!.Value;
        }

        if (requestedOutputPower < minimumOutputPower)
        {
            Log.Information(
                "The requested output power ({RequestedOutputPower:N1} dBm) is less than the minimum output power ({MaximumOutputPower:N1} dBm) of the reader",
                requestedOutputPower, minimumOutputPower);
            return minimumOutputPower!.Value;
        }

        return requestedOutputPower;
    }
    
    /// <summary>
    /// Makes the frequency regulation in settings one the device supports. It does nothing without
    /// settings, without a regulation section, or with a missing or empty supported list.
    /// </summary>
    private static void DetermineFrequencyRegulationSettings(SettingsRoot? settings,
        ICollection<FrequencyRegulationEnum>? supportedFrequencyRegulations)
    {
        var settingsRfidRegulationAndFrequencies = settings?.Rfid?.RegulationAndFrequencies;

        if (settingsRfidRegulationAndFrequencies == null || supportedFrequencyRegulations == null ||
            supportedFrequencyRegulations.Count <= 0)
            return;

        // With no regulation chosen, it takes the first of the country's regulations that the
        // device supports when a country code is set, and otherwise the first supported one.
        // Example: supported {A, B} with country list [C, B] gives B, while country list [C] gives
        // A.
        if (!settingsRfidRegulationAndFrequencies.FrequencyRegulation.HasValue)
        {
            var settingsFrequencyRegulation = supportedFrequencyRegulations.First();

            if (settingsRfidRegulationAndFrequencies.CountryCode != null)
            {
                var countrySupportedFrequencyRegulation = RfidRegulatory
                    .GetRfidRegulationsByCountry(settingsRfidRegulationAndFrequencies.CountryCode.ToString()!)
                    .ToList().FirstOrDefault(supportedFrequencyRegulations.Contains);

                // A match equal to the enum's default value counts as no match and leaves the
                // first supported regulation in place.
                if (countrySupportedFrequencyRegulation != default)
                    settingsFrequencyRegulation = countrySupportedFrequencyRegulation;
            }

            settings!.Rfid!.RegulationAndFrequencies!.FrequencyRegulation = settingsFrequencyRegulation;
        }
        else
        {
            // A chosen regulation the device does not support is replaced in the same way, and its
            // ActiveFrequencies are cleared. A supported choice is left as it is, frequencies
            // included.
            if (!supportedFrequencyRegulations.Contains(settingsRfidRegulationAndFrequencies.FrequencyRegulation
                    .Value))
            {
                settings!.Rfid!.RegulationAndFrequencies!.ActiveFrequencies = null;
                var settingsFrequencyRegulation = supportedFrequencyRegulations.First();
                if (settingsRfidRegulationAndFrequencies.CountryCode.HasValue)
                {
                    var countrySupportedFrequencyRegulation = RfidRegulatory
                        .GetRfidRegulationsByCountry(settingsRfidRegulationAndFrequencies.CountryCode.Value.ToString())
                        .FirstOrDefault(supportedFrequencyRegulations.Contains);
                    if (countrySupportedFrequencyRegulation != default)
                        settingsFrequencyRegulation = countrySupportedFrequencyRegulation;
                }

                settings.Rfid.RegulationAndFrequencies.FrequencyRegulation = settingsFrequencyRegulation;
            }
        }
    }

    /// <summary>
    /// Disposes only the transport; it does not call Disconnect or cancel Run.
    /// </summary>
    public virtual async ValueTask DisposeAsync()
    {
        Log.Information("Disposing peripheral...");
        if (Transport != null) 
            await Transport.DisposeAsync();
        Log.Information("Peripheral disposed");
    }
}
