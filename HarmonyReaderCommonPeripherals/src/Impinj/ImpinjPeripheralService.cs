/*
 * Drives a fixed RFID reader over LLRP and uses the reader's command shell, rshell, for the work
 * LLRP does not cover: NTP setup, switching the reader to its LLRP interface, reading model,
 * serial, MAC, firmware and selectable regions, changing region, rebooting, firmware upgrades and
 * NTP status. Every shell command goes through RShellSend, which runs rshell as a local process
 * when the service runs on the reader and over an SSH client otherwise. ParseRShellReply turns
 * each key='value' reply into a dictionary. Connect must finish its shell steps before the base
 * LLRP connection opens, and the firmware version, legacy flag and supported regulations it
 * records are later read by SetLed, UpdateDeviceFirmware and ApplySettings. The LLRP overrides add
 * vendor custom parameters to antenna, RO spec and access spec building, and they pull vendor
 * results such as authentication replies and RF phase out of tag reports.
 */
using HarmonyCommon.Constants;
using HarmonyCommon.Enums;
using HarmonyCommon.Extensions;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.GenericLlrp;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Extensions;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Messages.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderOperation;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using Renci.SshNet;
using Renci.SshNet.Common;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HarmonyReaderCommon.Transport;
using Session = HarmonyCommon.Models.Settings.Session;

namespace HarmonyReaderCommon.Peripherals.Impinj;

public class ImpinjPeripheralService : GenericLlrpPeripheralService, IPeripheralNtpInterface, IPeripheralFirmwareVersionInterface, IPeripheralRebootInterface, IPeripheralBackendConnectionStateInterface, IPeripheralUpdateDeviceFirmwareInterface
{
    /// <summary>
    /// Static and not readonly: Connect reassigns it with a ModelName property, so every instance's
    /// later log events carry the model of the last reader that connected.
    /// </summary>
    private static ILogger log = Log.ForContext<ImpinjPeripheralService>();

    private const string RShellUsername = "root";
    private const string RShellPassword = "<rshell-password>";
    /// <summary>
    /// Command timeout in milliseconds for the SSH path only. The local rshell path waits a fixed
    /// 1000 ms instead.
    /// </summary>
    private const int RShellReceiveTimeout = 5000;

    /// <summary>
    /// Set to true in Connect when the model name contains "Speedway" and never set back to false.
    /// SetLed and UpdateDeviceFirmware return early while it is true, and GetAntennaConfiguration
    /// lowers the sensitivity target by 10.
    /// </summary>
    private bool isLegacySpeedway;

    /// <summary>
    /// Token source and task of the current blink loop. StartBlinkingLed replaces both, and
    /// StopBlinkingLed cancels the loop and waits for it to finish.
    /// </summary>
    private CancellationTokenSource? ledCancellationTokenSource;
    private Task? ledTask;
    /// <summary>
    /// Assigned only when the service does not run on the reader. On the reader it stays null, but
    /// RShellSend never reaches it there because it routes to RShellSendLocal.
    /// </summary>
    private readonly SshClient rShellClient;
    /// <summary>
    /// Null until Connect parses the "show image summary" reply. While it is null, SetLed does
    /// nothing.
    /// </summary>
    private string? FirmwareVersion { get; set; } = null!;
    private List<decimal> ReaderAvailableFrequencies { get; set; } = new();

    public ImpinjPeripheralService(ITransport transport) : base(transport)
    {
        // Stays null when the transport is not Ethernet TCP, so the SSH client then gets no host.
        string? tcpAddress = null;
        if (transport.TransportParameters is EthernetTcpTransportParameters tcpParameters)
        {
            tcpAddress = tcpParameters.Address;
        }

        if (!RunsOnReader)
        {
            // Not running on the reader itself
            rShellClient = new SshClient(tcpAddress, RShellUsername, RShellPassword);
        }

        log.Information("Service started");
    }
    
    public event Action<string?>? OnFirmwareVersionChanged;
    public event Action<List<string?>?, bool?>? OnNtpInformationChanged;

    /// <summary>
    /// The LED shows steady green while the backend is connected and blinks red with 500 ms on and
    /// 500 ms off, a one-second period, while it is not.
    /// </summary>
    public Task SetBackendConnectionState(bool connected)
    {
        log.Information("Changing LED because of backend connected: {Connected}...", connected);
        
        // Any running blink loop is stopped first, so it cannot overwrite the steady green set
        // next.
        StopBlinkingLed();

        if (connected)
        {
            // Green
            SetLed(0, 255, 0);
        }
        else
        {
            // Blink red
            StartBlinkingLed(255, 0, 0, 500, 500);
        }
        
        log.Information("LED changed because of backend connection status changed");
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Writes one brightness value per colour to the reader's sysfs LED files. The channels are set
    /// one after another, not atomically.
    /// </summary>
    private void SetLed(int red, int green, int blue)
    {
        // Off the reader, the sysfs files belong to the host, so nothing is written.
        if (!RunsOnReader)
        {
            return;
        }

        if (isLegacySpeedway)
        {
            // No LEDs available on Gen2
            return;
        }

        if (FirmwareVersion == null)
        {
            return;
        }

        var currentFirmwareVersion = new Version(FirmwareVersion);
        var notSupportedFirmwareVersionFrom = new Version("8.0.0.0");
        var notSupportedFirmwareVersionUntil = new Version("8.1.7.0");
        if (currentFirmwareVersion >= notSupportedFirmwareVersionFrom && currentFirmwareVersion <= notSupportedFirmwareVersionUntil)
        {
            // Current firmware version isn't supporting LED control in sysfs (https://community.impinj.com/t5/Impinj-Reader-Hub/Speedway-R700-firmware-8-1-8-1-x-changes-to-sysfs-LED-behavior/m-p/41064)
            return;
        }

        try
        {
            File.WriteAllText("/sys/devices/platform/leds/leds/status-red/brightness", red.ToString());
            File.WriteAllText("/sys/devices/platform/leds/leds/status-green/brightness", green.ToString());
            File.WriteAllText("/sys/devices/platform/leds/leds/status-blue/brightness", blue.ToString());
        }
        catch (Exception ex)
        {
            // A failed write is logged and swallowed, so LED trouble never breaks the backend
            // state change or the dispose path that call this method.
            log.Information(ex, "Error in writing status to LED");
        }
    }

    private void StartBlinkingLed(int red, int green, int blue, int on, int off)
    {
        // Local async loop that alternates the colour and off. Cancelling the token makes
        // Task.Delay throw, which ends the loop. Because that exception is caught here, the task
        // completes normally and StopBlinkingLed's Wait does not throw.
        async Task BlinkAsync(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    SetLed(red, green, blue);
                    await Task.Delay(on, cancellationToken);

                    SetLed(0, 0, 0);
                    await Task.Delay(off, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
            
            log.Information("Blinking LED stopped");
        }

        // Only one blink loop runs at a time. The previous one is cancelled and awaited before the
        // token source and task are replaced.
        StopBlinkingLed();

        ledCancellationTokenSource = new CancellationTokenSource();
        ledTask = BlinkAsync(ledCancellationTokenSource.Token);
        
        log.Information("Blinking LED started");
    }

    private void StopBlinkingLed()
    {
        log.Information("Stopping blinking LED...");

        // Wait blocks the caller until the loop leaves its current delay. When no loop was ever
        // started, both fields are null and the method only logs.
        ledCancellationTokenSource?.Cancel();
        ledTask?.Wait();
    }

    /// <summary>
    /// Runs one shell command and returns true on success. reply stays null when the call fails.
    /// </summary>
    private bool RShellSend(string cmd, out string? reply)
    {
        reply = null;

        if (!RunsOnReader)
        {
            // Running not on the reader, but from a VM, our container, etc.
            return RShellSendWithClient(cmd, ref reply);
        }

        return RShellSendLocal(cmd, ref reply);
    }

    /// <summary>
    /// Starts "rshell -c &lt;cmd&gt;" with both streams redirected and gives it one second. reply
    /// is stdout with trailing whitespace, such as the final newline, removed, and stderr is read
    /// but discarded. A timeout or start failure is logged and reported as false.
    /// </summary>
    private static bool RShellSendLocal(string cmd, ref string? reply)
    {
        Process? process = null;
        
        try
        {
            var processStartInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            processStartInfo.ArgumentList.Add("-c");
            processStartInfo.ArgumentList.Add(cmd);
            processStartInfo.FileName = "rshell";

            process = Process.Start(processStartInfo);
            // Both redirected streams are drained while rshell runs so it cannot block on a full
            // pipe.
            var readingTask = process?.StandardOutput.ReadToEndAsync();
            process?.StandardError.ReadToEndAsync();
            
            // A process that has not exited within 1000 ms is treated as a failure through the
            // thrown TimeoutException, which the catch below turns into false.
            if (process?.WaitForExit(1000) == true)
            {
                // After exit, Result waits for the stdout reader to reach end of stream, so it
                // returns the complete output.
                reply = readingTask!.Result.TrimEnd();
            }
            else
            {
                throw new TimeoutException();
            }
        }
        catch (Exception ex)
        {
            log.Error(ex, "Exception in running RShell");
            return false;
        }
        finally
        {
            // The process is killed and disposed on every path, including the timeout path, so a
            // hung rshell is not left running.
            process?.Kill();
            process?.Dispose();
        }

        return true;
    }
    
    /// <summary>
    /// Connects the SSH client lazily on first use and reuses the open session afterwards.
    /// </summary>
    private bool RShellSendWithClient(string cmd, ref string? reply)
    {
        if (!rShellClient.IsConnected)
        {
            rShellClient.Connect();

            if (!rShellClient.IsConnected)
            {
                log.Warning("Unable to connect to RShell");
                return false;
            }
        }

        // Each command runs on its own SSH channel, and the using statement closes that channel
        // after the Result has been read.
        using var sshCommand = rShellClient.CreateCommand(cmd);
        sshCommand.CommandTimeout = TimeSpan.FromMilliseconds(RShellReceiveTimeout);

        try
        {
            // A connection or timeout error is only logged. The Result check below then decides
            // what is returned.
            sshCommand.Execute();
        }
        catch (SshConnectionException ex)
        {
            log.Error(ex, "RShell Connection Exception");
        }
        catch (SshOperationTimeoutException ex)
        {
            log.Error(ex, "RShell Time-out Exception");
        }

        // An empty or null Result counts as failure, so a command that succeeds but prints nothing
        // also returns false.
        if (string.IsNullOrEmpty(sshCommand.Result))
        {
            return false;
        }

        reply = sshCommand.Result;
        return true;
    }

    /// <summary>
    /// Builds a key to value map from an rshell reply. The first line is always skipped, and every
    /// later line containing '=' is split at '='. Key and value are the first two parts, and single
    /// quotes are trimmed from the value. For example, a header line followed by
    /// "SerialNumber='12-345'" yields SerialNumber → 12-345. A null reply gives an empty map. Keys
    /// must be unique because Add throws on a repeated key.
    /// </summary>
    private static Dictionary<string, string?> ParseRShellReply(string? reply)
    {
        var replyParsed = new Dictionary<string, string?>();

        if (reply == null)
        {
            return replyParsed;
        }

        var lines = reply.Split('\n');
        foreach (var line in lines.Skip(1))
        {
            if (!line.Contains('='))
            {
                continue;
            }

            var parts = line.Split('=');
            var key = parts[0];
            var value = parts[1].Trim('\'');

            replyParsed.Add(key, value);
        }

        return replyParsed;
    }

    /// <summary>
    /// Order matters here. The shell steps (NTP, interface switch, platform, firmware, regions) run
    /// first, then base.Connect opens LLRP, and only then are the vendor extension, capability and
    /// configuration messages sent. Any exception disconnects and returns false.
    /// </summary>
    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        log.Information("Connecting...");

        try
        {
            log.Information("Executing RShell commands...");
            // The results of the four NTP commands are ignored. They disable NTP, drop all
            // servers, add NtpServer and enable NTP again, so the reader ends up with that single
            // server.
            RShellSend("config network ntp disable", out _);
            RShellSend("config network ntp delall", out _);
            RShellSend($"config network ntp add {NtpServer}", out _);
            RShellSend("config network ntp enable", out _);

            // Check if reader uses LLRP interface before setting it
            if (RShellSend("show rfid interface", out var replyReaderInterface))
            {
                var replyReaderInterfaceDictionary = ParseRShellReply(replyReaderInterface);
                if (replyReaderInterfaceDictionary.TryGetValue("interface", out var interfaceName))
                {
                    log.Information("Reader is running on {Interface}", interfaceName);

                    // Both interface names mean LLRP is already active. Any other name triggers a
                    // switch, followed by a 10-second wait so the reader can restart its LLRP
                    // service before base.Connect dials in.
                    if (interfaceName is not ("Impinj LLRP Interface" or "llrp"))
                    {
                        // Reader is running the Impinj interface, change to LLRP
                        if (RShellSend("config rfid interface llrp", out _))
                        {
                            var delay = TimeSpan.FromSeconds(10);
                            log.Information("Reader changed to LLRP interface, waiting {Delay} seconds before attempting to connect", delay);
                            await Task.Delay(delay, cancellationToken);
                        }
                        else
                        {
                            log.Error("Error in changing reader to use LLRP interface");
                        }
                    }
                }
                else
                {
                    // The reply had no "interface" key, so no switch is attempted.
                    log.Information("This is a LLRP-only reader");
                }
            }

            // Get hardware information from reader (model name, serial) and existing software information (firmware version)
            if (!RShellSend("show system platform", out var replySystemPlatform))
            {
                log.Error("Error obtaining model, serial and/or MAC address from RShell session");
                await Disconnect(cancellationToken);
                return false;
            }

            var replySystemPlatformParsed = ParseRShellReply(replySystemPlatform);
            string modelName;
            string serialNumber;
            string macAddress;
            // The indexer throws KeyNotFoundException when a key is absent. The catch below turns
            // that into a logged failure.
            try
            {
                modelName = replySystemPlatformParsed["ModelName"]!;
                // Dashes are removed from the serial, for example "12-345-678" becomes "12345678".
                serialNumber = replySystemPlatformParsed["SerialNumber"]!.Replace("-", "");
                macAddress = replySystemPlatformParsed["MACAddress"]!;

                log = log.ForContext("ModelName", modelName);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Required information not available from SystemPlatform: {@SystemPlatform}, original data {ReplySystemPlatform}", replySystemPlatformParsed, replySystemPlatform);
                return false;
            }

            if (modelName.Contains("Speedway"))
            {
                // Extra checks are required when running on an Impinj Speedway reader
                isLegacySpeedway = true;
            }

            if (!RShellSend("show image summary", out var replySoftwareVersion))
            {
                log.Error("Error obtaining firmware version");
                await Disconnect(cancellationToken);
                return false;
            }

            var replySoftwareVersionParsed = ParseRShellReply(replySoftwareVersion);
            FirmwareVersion = replySoftwareVersionParsed["PrimaryImageSystemVersion"]?.Split('+').FirstOrDefault();

            // Recorded before FirmwareVersion listeners are notified, so they already see the
            // model.
            HardwareInformation.SetHardwareInformation("Impinj", modelName, serialNumber, macAddress);

            OnFirmwareVersionChanged?.Invoke(FirmwareVersion);

            // Get available regulations on this reader, and harmonize them with possible regulations in Harmony settings
            if (!RShellSend("show system region", out var replySystemRegion))
            {
                log.Error("Error obtaining regions from RShell session");
                await Disconnect(cancellationToken);
                return false;
            }

            var replySystemRegionParsed = ParseRShellReply(replySystemRegion);

            if (replySystemRegionParsed.TryGetValue("SelectableRegions", out var selectableRegions))
            {
                // The list is rebuilt on each connect, so regulations from an earlier reader
                // session are dropped. It is rebuilt only when the reply has SelectableRegions;
                // without that key the previous list stays.
                RfidCapabilities.SupportedFrequencyRegulations = new List<FrequencyRegulationEnum>();

                // The position in the comma list is kept so that an unknown ID can be logged with
                // its "SelectableRegion{index}" description. IDs 0, 23, 26 and 27 map to FCC. IDs 1,
                // 2, 5, 6 and 11 are only logged, so they never become selectable. Every
                // regulation added here must map back to an ID in RegulationToString, or
                // ApplySettings would send "255".
                foreach (var (value, index) in selectableRegions.Split(',').Select((value, index) => (value, index)))
                {
                    // AddIfNotExists keeps each regulation once, even when several IDs map to it.
                    switch (value)
                    {
                        case "0":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.FccSection15_247_B);
                            break;
                        case "1":
                            log.Warning("This reader still supports ETSI EN 300-220");
                            break;
                        case "2":
                            log.Warning("This reader still supports ETSI EN 302-208 pre-1.4.1");
                            break;
                        case "3":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.China_920);
                            break;
                        case "4":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.China_920);
                            break;
                        case "5":
                            log.Warning("This reader still supports Japan 952-954 MHz");
                            break;
                        case "6":
                            log.Warning("This reader still supports Japan 952-955 MHz, 10mW max power");
                            break;
                        case "7":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.EU_EN_300_220_V2_1_2);
                            break;
                        case "8":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Thailand_920);
                            break;
                        case "9":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Japan_916_HighPower);
                            break;
                        case "10":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Japan_916_HighPower);
                            break;
                        case "11":
                            log.Warning("This reader still supports Japan 952-956 MHz (without LBT)");
                            break;
                        case "12":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Japan_916_HighPower);
                            break;
                        case "13":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Japan_916_HighPower);
                            break;
                        case "14":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Etsi302208_865);
                            break;
                        case "15":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.EU_EN_300_440_V3_1_1);
                            break;
                        case "16":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Brazil_902);
                            break;
                        case "17":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.NewZealand_920);
                            break;
                        case "18":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.NewZealand_920);
                            break;
                        case "19":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.India_865_4Channels_Impinj);
                            break;
                        case "20":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Vietnam_918);
                            break;
                        case "21":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Australia_920_HighPower);
                            break;
                        case "22":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Singapore_920_HighPower);
                            break;
                        case "23":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.FccSection15_247_B);
                            break;
                        case "24":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Korea_917_LowPower);
                            break;
                        case "25":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Indonesia_923);
                            break;
                        case "26":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.FccSection15_247_B);
                            break;
                        case "27":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.FccSection15_247_B);
                            break;
                        case "28":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Taiwan_922);
                            break;
                        case "29":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Etsi302208_865);
                            break;
                        case "30":
                            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Philippines_918);
                            break;
                        case "255":
                            log.Information("Unsupported region ID {RegionId}", value);
                            break;
                        default:
                            // The index is the position within the SelectableRegions list. For
                            // example, an unknown third entry looks up "SelectableRegion2" for its
                            // description.
                            if (replySystemRegionParsed.TryGetValue($"SelectableRegion{index}", out var friendlyName))
                            {
                                log.Warning("Unknown region ID {RegionId} with description {Description}", value, friendlyName);
                            }
                            else
                            {
                                log.Warning("Unknown region ID {RegionId}", value);
                            }
                            break;
                    }
                }
            }

            // Only once the Octane on Impinj reader is changed/checked, connected is made with LLRP
            if (!await base.Connect(cancellationToken))
            {
                return false;
            }

            // Continue with specific Impinj actions
            await EnableExtension(cancellationToken);

            // Request Impinj reader capabilities
            await ImpinjGetReaderCapabilities(cancellationToken);

            // Set Impinj reader configuration parameters
            await ImpinjSetReaderConfig(cancellationToken);

            log.Information("Reader successfully connected");

            return true;
        }
        catch (Exception ex)
        {
            log.Information(ex, "Failing to connect to Impinj Reader: {Message}", ex.Message);
            await Disconnect(cancellationToken);
            return false;
        }
    }

    /// <summary>
    /// Sends "reboot" and ignores the reply. The method returns as soon as the command call
    /// returns, without waiting for the reader to come back.
    /// </summary>
    public Task Reboot()
    {
        try
        {
            RShellSend("reboot", out _);
            log.Information("Reboot executed");
        }
        catch( Exception ex)
        {
            log.Error(ex, "Exception in Reboot");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing unless the service is connected. A regulation is handled only when it appears
    /// in RfidCapabilities.SupportedFrequencyRegulations, which Connect filled. The reader is sent
    /// a new region ID only when OperatingRegion differs, and a successful change schedules a
    /// reboot. The base settings are applied afterwards in every case.
    /// </summary>
    public override async Task ApplySettings(SettingsRoot? harmonySettings)
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        var mustRebootAfterSettingsUpdated = false;

        if (harmonySettings?.Rfid?.RegulationAndFrequencies?.FrequencyRegulation is { } frequencyRegulation)
        {
            if (RfidCapabilities.SupportedFrequencyRegulations.Contains(frequencyRegulation))
            {
                // Configured regulation is supported
                if (RShellSend("show system region", out var replySystemRegion))
                {
                    var replySystemRegionDictionary = ParseRShellReply(replySystemRegion);
                    if (replySystemRegionDictionary.TryGetValue("OperatingRegion", out var currentRegionString))
                    {
                        var harmonyRegionString = RegulationToString(frequencyRegulation);

                        // Compares rshell's ID string with the ID from RegulationToString. Because
                        // that method gives the lowest ID for a shared regulation, a reader
                        // operating on ID 29 while Etsi302208_865 (ID "14") is configured is moved
                        // to 14 and rebooted.
                        if (currentRegionString != harmonyRegionString)
                        {
                            // Configured region is not yet active
                            if (RShellSend($"config system region {harmonyRegionString}", out var configReader))
                            {
                                Log.Information("Setting region successful: {ConfigResult}", configReader);
                                mustRebootAfterSettingsUpdated = true;
                            }
                            else
                            {
                                Log.Error("Error setting desired region: {FrequencyRegulationString}", harmonyRegionString);
                            }
                        }
                        else
                        {
                            // Configured region is already active
                            Log.Information("Region already set: {CurrentRegion}", currentRegionString);
                        }
                    }
                    else
                    {
                        Log.Error("Error parsing RShell region reply");
                    }
                }
                else
                {
                    Log.Error("Error retrieving region");
                }
            }
            else
            {
                // Configured regulation not supported
                Log.Warning("Configured region is unsupported");
            }

            if (mustRebootAfterSettingsUpdated)
            {
                // Reboot is only mandatory when changing region
                await Reboot();
            }
        }
        
        await base.ApplySettings(harmonySettings);
    }

    /// <summary>
    /// Builds an upgrade file name from the lowercased model and the requested version, starts the
    /// upgrade through rshell, polls "show image summary" every 500 ms until UpgradeStatus is
    /// "Ready", then reboots. Legacy models are skipped.
    /// </summary>
    public async Task UpdateDeviceFirmware(UpdateDeviceFirmwareParameters? updateDeviceFirmwareParameters)
    {
        try
        {
            if (isLegacySpeedway)
            {
                return;
            }

            // Construct upgrade URI
            const string username = "<ftp-username>";
            const string password = "<ftp-password>";
            const string host = "firmware-update.example";

            var version = updateDeviceFirmwareParameters?.Version;
            // EscapeDataString percent-encodes the name so that it can sit in the URI path, and a
            // null version leaves an empty version part.
            var filename = Uri.EscapeDataString($"{HardwareInformation.Model.ToLower()}_octane_production-{version}.upgx");
            var uri = $"ftps://{username}:{password}@{host}/Impinj/{filename}";

            // The logged URI omits the user-info part of the URI that is actually sent.
            log.Information("Trying to update with URI {Uri}...", $"ftps://{host}/Impinj/{filename}");

            RShellSend($"config image upgrade {uri}", out var configImageUpgradeReply);
            log.Information("Config image upgrade result: {ConfigImageUpgradeReply}", configImageUpgradeReply);

            var upgradeStatus = "";
            // Cancelling RunCancellationToken ends the loop, and it also makes the Task.Delay
            // below throw. That exception lands in the catch, so no reboot is sent.
            while (!upgradeStatus.Equals("Ready") && !RunCancellationToken.IsCancellationRequested)
            {
                RShellSend("show image summary", out var reply);
                var replyParsed = ParseRShellReply(reply);
                // The indexer throws when UpgradeStatus is missing, for example when the command
                // failed and reply is null. The exception ends the update through the catch,
                // without a reboot.
                upgradeStatus = replyParsed["UpgradeStatus"];
                replyParsed.TryGetValue("LastOperation", out var lastOperation);
                replyParsed.TryGetValue("LastOperationStatus", out var lastOperationStatus);
                
                log.Information("Upgrade status: {@UpgradeStatus} (Last operation: {LastOperation}, last operation status: {LastOperationStatus})", upgradeStatus, lastOperation, lastOperationStatus);

                await Task.Delay(500, RunCancellationToken);
            }

            log.Information("Update completed, rebooting...");

            RShellSend("reboot", out _);
        }
        catch (Exception ex)
        {
            log.Error(ex, "Exception in UpdateDeviceFirmware");
        }
    }

    /// <summary>
    /// Sends the vendor extension enable message and returns the typed response. The result is not
    /// checked by Connect.
    /// </summary>
    private async Task<ImpinjEnableExtensionsResponseMessage?> EnableExtension(CancellationToken cancellationToken)
    {
        var request = new ImpinjEnableExtensionsMessage();
        return await SendAndReceiveSpecificMessage<ImpinjEnableExtensionsResponseMessage>(request, cancellationToken);
    }

    /// <summary>
    /// Requests capabilities together with every vendor-specific capability via the requested-data
    /// custom parameter.
    /// </summary>
    private async Task<GetReaderCapabilitiesResponseMesssage?> ImpinjGetReaderCapabilities(CancellationToken cancellationToken)
    {
        var request = new GetReaderCapabilitiesMessage()
        {
            CustomExtensionPointList = new List<CustomParameter>
            {
                new ImpinjRequestedDataParameter
                {
                    RequestedData = ImpinjRequestedDataEnum.AllCapabilities
                }
            }
        };
        return await SendAndReceiveSpecificMessage<GetReaderCapabilitiesResponseMesssage>(request, cancellationToken);
    }

    /// <summary>
    /// Sends one GPI debounce entry of 30 ms per GPI port, numbered from 1 to GpiCount, and then
    /// puts the report buffer in low-latency mode. With four GPIs this means ports 1 to 4 plus the
    /// buffer parameter, five custom parameters in all.
    /// </summary>
    private async Task<SetReaderConfigResponseMessage?> ImpinjSetReaderConfig(CancellationToken cancellationToken)
    {
        var customParameterList = new List<CustomParameter>();

        for(var index = 1; index <= GpioCapabilities.GpiCount; ++index)
        {
            customParameterList.Add(new ImpinjGpiDebounceConfiguration
            {
                GpiPortNum = (ushort)index,
                GpiDebounceTimerMSec = 30
            });
        }

        customParameterList.Add(new ImpinjReportBufferConfigurationParameter
        {
            ReportBufferMode = ImpinjReportBufferModeEnum.LowLatency
        });

        var request = new SetReaderConfigMessage()
        {
            CustomExtensionPointList = customParameterList
        };
        return await SendAndReceiveSpecificMessage<SetReaderConfigResponseMessage>(request, cancellationToken);
    }

    private async Task<GetReaderConfigResponseMessage?> ImpinjGetReaderConfig(CancellationToken cancellationToken)
    {
        var request = new GetReaderConfigMessage()
        {
            CustomExtensionPointList = new List<CustomParameter>
            {
                new ImpinjRequestedDataParameter
                {
                    RequestedData = ImpinjRequestedDataEnum.AllConfiguration
                }
            }
        };
        return await SendAndReceiveSpecificMessage<GetReaderConfigResponseMessage>(request, cancellationToken);
    }

    /// <summary>
    /// Numbering continues after the base access specs. If the base list holds two op specs, the
    /// authenticate op spec gets ID 3. It is added only when Authenticate settings are present.
    /// </summary>
    internal override List<LlrpParameter> GetOpSpecParameters(RfidAccessParameters rfidAccessParameters)
    {
        var opSpecList = base.GetOpSpecParameters(rfidAccessParameters);
        var opSpecId = (ushort)(opSpecList.Count + 1);
        if (rfidAccessParameters.Authenticate is { } authParameters)
        {
            opSpecList.Add(new ImpinjAuthenticateParameter
            {
                OpSpecId = opSpecId,
                AccessPassword = rfidAccessParameters.AccessPassword.ToUInt(), 
                SendRep = authParameters.SendResponse == RfidAuthenticateSendResponseEnum.Send,
                IncRepLen = authParameters.IncludeReplyLength, 
                Csi = authParameters.CryptoSuite, 
                Message = authParameters.Message.ToWordList()
            });
        }

        return opSpecList;
    }

    /// <summary>
    /// Builds the generic LLRP antenna configuration: session, tag population, state-aware
    /// singulation for target B, and transmit and receive settings. GetAntennaConfiguration relies
    /// on AirProtocolInventoryCommandSettings holding exactly one C1G2InventoryCommandParameter.
    /// </summary>
    private AntennaConfigurationParameter GetImpinjAntennaConfiguration(SettingsRoot settings, SettingsRfidAntenna? settingsAntenna = null)
    {
        var settingsRfid = settings.Rfid;

        // Antenna ID 0 is used when no antenna is given, which LLRP treats as all antennas.
        var antennaId = (ushort)(settingsAntenna?.AntennaId ?? 0);

        var antennaConfiguration = new AntennaConfigurationParameter
        {
            AntennaId = antennaId
        };

        // The session number is packed into the two-bit LLRP field, for example Session2 becomes
        // 0b10. A missing session falls back to S1.
        var session = settingsRfid?.Session switch
        {
            Session.Session0 => (ushort)0b00,
            Session.Session1 => (ushort)0b01,
            Session.Session2 => (ushort)0b10,
            Session.Session3 => (ushort)0b11,
            _ => (ushort)0b01 // Use 'normal' value from Llrp 1.1: S1
        };

        var airProtocolTagInventoryCommandSettings = new C1G2InventoryCommandParameter
        {
            C1G2SingulationControl = new C1G2SingulationControlParameter
            {
                Session = new LlrpTwoBits(session),
                TagPopulation = (ushort)(settingsRfid?.TagPopulationEstimate ?? 30),
                TagTransitTime = 30
            }
        };

        // State-aware singulation is used only for target B, and only when the reader reports the
        // capability.
        if (settingsRfid is { Target: Target.B } && CanDoTagInventoryStateAwareSingulation)
        {
            // TagInventoryStateAwareSingulation feature is available
            airProtocolTagInventoryCommandSettings.TagInventoryStateAware = true;
            airProtocolTagInventoryCommandSettings.C1G2SingulationControl!.TagInventoryStateAwareSingulationAction = new C1G2TagInventoryStateAwareSingulationActionParameter
            {
                I = IEnum.StateB,
                S = SEnum.NotSl
            };
        }

        antennaConfiguration.AirProtocolInventoryCommandSettings = new List<AirProtocolInventoryCommandParameter>
        {
            airProtocolTagInventoryCommandSettings
        };

        // Prefer antenna setting if available
        if ((settingsAntenna?.OutputPower ?? settingsRfid?.OutputPower) is { } outputPower)
        {
            // Make sure the output power is a supported value
            var validatedOutputPower = GenericPeripheralService.ValidateOutputPower(RfidCapabilities, outputPower);

            // Picks the table key whose value is closest to the validated power. For entries 30.00
            // and 30.25 with 30.10 requested, the differences are 0.10 and 0.15, so 30.00 wins.
            // OrderBy is stable, so a tie goes to the entry that comes first in the table.
            var transmitPowerId = OutputPowerTable.OrderBy(k => Math.Abs(k.Value - validatedOutputPower)).First().Key;

            antennaConfiguration.RfTransmitterSettings = new RfTransmitterParameter
            {
                TransmitPower = transmitPowerId,
                HopTableId = 1, // Impinj
                ChannelIndex = 1 // Impinj
            };
        }

        // Prefer antenna setting if available
        if ((settingsAntenna?.MinimumSensitivity ?? settingsRfid?.MinimumSensitivity) is { } minimumSensitivity)
        {
            // GetAntennaConfiguration replaces this receiver setting using the +90 offset, so for
            // the vendor path this value is only an intermediate.
            var receiveSensitivityId = ReceiveSensitivityTable.OrderBy(k => Math.Abs(k.Value - minimumSensitivity)).First().Key;

            antennaConfiguration.RfReceiverSettings = new RfReceiverParameter
            {
                ReceiverSensitivity = receiveSensitivityId
            };
        }

        return antennaConfiguration;
    }

    /// <summary>
    /// Extends the generic antenna configuration with vendor custom parameters on its single C1G2
    /// inventory command: a search mode (one per tag filter, or one plain one), low duty cycle, a
    /// fixed-frequency channel list, and an offset receive sensitivity. It then sets the RF mode
    /// index.
    /// </summary>
    internal override AntennaConfigurationParameter GetAntennaConfiguration(SettingsRoot settings, SettingsRfidAntenna? settingsAntenna = null)
    {
        var settingsRfid = settings.Rfid!;

        var antennaConfiguration = GetImpinjAntennaConfiguration(settings, settingsAntenna);
        var airProtocolTagInventoryCommandSettings = (C1G2InventoryCommandParameter)antennaConfiguration.AirProtocolInventoryCommandSettings!.First();

        // Add Impinj extensions to default behaviour
        var customParameterList = new List<CustomParameter>();
        // The list is attached to the inventory command before it is filled, so every Add below
        // lands in the outgoing parameter.
        airProtocolTagInventoryCommandSettings.CustomExtensionPointList = customParameterList;

        // Target B has no entry and uses ReaderSelected here. The B behaviour comes from the
        // state-aware singulation set in GetImpinjAntennaConfiguration.
        var impinjInventorySearchMode = settingsRfid?.Target switch
        {
            Target.A => ImpinjInventorySearchModeEnum.SingleTargetInventory,
            Target.Ab => ImpinjInventorySearchModeEnum.DualTargetInventory,
            Target.TagFocus => ImpinjInventorySearchModeEnum.SingleTargetInventoryWithSuppression,
            Target.SingleTargetReset => ImpinjInventorySearchModeEnum.SingleTargetReset,
            Target.DualTargetBToASelect => ImpinjInventorySearchModeEnum.DualTargetInventoryWithReset,
            _ => ImpinjInventorySearchModeEnum.ReaderSelected
        };

        // Check for Filter usage
        var tagFilters = settingsRfid?.TagFilters ?? new List<SettingsRfidTagFilter>();
        if (tagFilters.Count > 0)
        {
            // Each filter produces its own search-mode parameter, all using the same search mode,
            // each with its own select and a microcycle that queries state B. Two filters
            // therefore give two search-mode parameters.
            foreach (var tagFilter in tagFilters)
            {
                var impinjSelectTarget = tagFilter.Target switch
                {
                    SessionWithSl.InventoriedS0 => ImpinjSelectTargetEnum.InventoriedFlagSession0,
                    SessionWithSl.InventoriedS1 => ImpinjSelectTargetEnum.InventoriedFlagSession1,
                    SessionWithSl.InventoriedS2 => ImpinjSelectTargetEnum.InventoriedFlagSession2,
                    SessionWithSl.InventoriedS3 => ImpinjSelectTargetEnum.InventoriedFlagSession3,
                    _ => ImpinjSelectTargetEnum.InventoriedFlagSession0
                };

                var impinjSelectAction = tagFilter.Action switch
                {
                    SelectAction.MatchingAssertSlInventoriedToAAndNotMatchingDeassertSlInventoriedToB => ImpinjSelectActionEnum.AssertSLOrA_DeassertSLOrB,
                    SelectAction.MatchingAssertSlInventoriedToAAndNotMatchingDoNothing => ImpinjSelectActionEnum.AssertSLOrA_Noop,
                    SelectAction.MatchingDoNothingAndNotMatchingDeassertSlOrInventoriedToB => ImpinjSelectActionEnum.Noop_DeassertSLOrB,
                    SelectAction.MatchingNegateSlOrInventoriedAToBBtoAAndNotMatchingDoNothing => ImpinjSelectActionEnum.NegateSLOrABBA_Noop,
                    SelectAction.MatchingDeassertSlOrInventoriedToBAndNotMatchingAssertSlOrInventoriedToA => ImpinjSelectActionEnum.DeassertSLOrB_AssertSLOrA,
                    SelectAction.MatchingDeassertSlOrInventoriedToBAndNotMatchingDoNothing => ImpinjSelectActionEnum.DeassertSLOrB_Noop,
                    SelectAction.MatchingDoNothingAndNotMatchingAssertSlOrInventoriedToA => ImpinjSelectActionEnum.Noop_AssertSLOrA,
                    _ => ImpinjSelectActionEnum.AssertSLOrA_DeassertSLOrB
                };

                var memoryBank = tagFilter.MemoryBank switch
                {
                    MemoryBank.Epc => MemoryBankEnum.Epc,
                    MemoryBank.Tid => MemoryBankEnum.Tid,
                    MemoryBank.User => MemoryBankEnum.User,
                    MemoryBank.Reserved => MemoryBankEnum.Reserved,
                    _ => MemoryBankEnum.Epc
                };

                var impinjCustomSelectParameter = new ImpinjCustomSelectParameter
                {
                    Target = impinjSelectTarget,
                    Action = impinjSelectAction,
                    C1G2TagInventoryMaskParameter = new C1G2TagInventoryMaskParameter
                    {
                        Mb = memoryBank,
                        Pointer = (ushort)tagFilter.Pointer,
                        TagMask = tagFilter.Mask.ToMsbFirstBitArray(tagFilter.Length)
                    }
                };

                var impinjRequiredSearchModeParameter = new ImpinjInventorySearchModeParameter
                {
                    InventorySearchMode = impinjInventorySearchMode,
                    ImpinjCustomSearchModeConfigParameter = new ImpinjCustomSearchModeConfigParameter
                    {
                        ImpinjCustomSelectParameter = impinjCustomSelectParameter,
                        ImpinjCustomMicrocycleParameter = new ImpinjCustomMicrocycleParameter
                        {
                            QueryTarget = ImpinjMicrocycleInventoriedStateEnum.InventoriedStateB
                        }
                    }
                };
                customParameterList.Add(impinjRequiredSearchModeParameter);
            }
        }
        else
        {
            customParameterList.Add(new ImpinjInventorySearchModeParameter()
            {
                InventorySearchMode = impinjInventorySearchMode
            });
        }

        // Present settings always enable the mode. Both timeouts are cast to ushort, so values
        // above 65535 wrap.
        if (settingsRfid?.LowDutyCycle != null)
        {
            customParameterList.Add(new ImpinjLowDutyCycleParameter
            {
                LowDutyCycleMode = ImpinjLowDutyCycleModeEnum.Enabled,
                EmptyFieldTimeout = (ushort)settingsRfid.LowDutyCycle.EmptyFieldTimeout,
                FieldPingInterval = (ushort)settingsRfid.LowDutyCycle.FieldPingInterval
            });
        }

        // Set fixed frequency mode through ImpinjFixedFrequencyList on this level (thing-wide)
        var impinjFixedFrequencyListParameter = new ImpinjFixedFrequencyListParameter
        {
            FixedFrequencyMode = ImpinjFixedFrequencyModeEnum.Disabled
        };

        if (settingsRfid?.RegulationAndFrequencies?.FrequencyRegulation is { } regulation)
        {
            var regulationConfiguration = RfidRegulatory.FrequencyRegulations.Find(item => item.FrequencyRegulation == settingsRfid.RegulationAndFrequencies?.FrequencyRegulation);
            var harmonyAvailableFrequencies = regulationConfiguration?.ChannelsInMhz ?? new List<decimal>();

            var harmonyExpectedFrequencies = settingsRfid.RegulationAndFrequencies?.ActiveFrequencies;

            if (regulationConfiguration?.AllowChannelSelection is true)
            {
                // This regulation allows channel selection
                if (harmonyExpectedFrequencies is { Count: > 0 })
                {
                    Log.Information("Setting custom channel list: {ChannelList}", harmonyExpectedFrequencies);

                    // Custom channel list, search for index of configured frequencies in available frequencies
                    var channelList = harmonyExpectedFrequencies.Select(item => (ushort)(harmonyAvailableFrequencies.IndexOf(item) + 1)).ToList();
                    impinjFixedFrequencyListParameter.ChannelList = channelList;
                    impinjFixedFrequencyListParameter.FixedFrequencyMode = ImpinjFixedFrequencyModeEnum.ReaderWillChooseTheChannelFromTheChannelIndicesProvidedInTheChannelList;
                }
                else
                {
                    // Default channel list, set fixed frequencies mode with full range
                    impinjFixedFrequencyListParameter.FixedFrequencyMode = ImpinjFixedFrequencyModeEnum.ReaderWillChooseTheChannelFromThoseAllowed;
                }
            }
        }

        customParameterList.Add(impinjFixedFrequencyListParameter);

        if ((settingsAntenna?.MinimumSensitivity ?? settingsRfid?.MinimumSensitivity) is { } minimumSensitivity)
        {
            // Add required sensitivity if set, based on upper limit, as this is miminum sensitivity, not some decibel representation of supported receiver sensitivity
            var receiveSensitivityValue = minimumSensitivity + 90;
            if (isLegacySpeedway)
            {
                // Legacy Speedway readers behave a bit differently (really short read ranges)
                receiveSensitivityValue -= 10;
            }

            var receiveSensitivityId = ReceiveSensitivityTable.OrderBy(k => Math.Abs(k.Value - receiveSensitivityValue)).First().Key;

            antennaConfiguration.RfReceiverSettings = new RfReceiverParameter
            {
                ReceiverSensitivity = receiveSensitivityId
            };
        }
        
        // End of Impinj extensions

        const ushort clampedWidebandModeIndex = 1002;
        const ushort unclampedModeIndex = 1003;
        const ushort autoModeIndex = 0;
        
        // When designing a new reading session type, the generated index must be calculated again.
        // The Reader Speedway Developer Kit provides the "get_rf_controls_summary.py" script to get the list of all available indexes.
        const ushort systemConfiguredModeIndex = clampedWidebandModeIndex;
        // Auto and any unlisted mode use clampedWidebandModeIndex, AutoFast uses
        // unclampedModeIndex, and HighestThroughput uses index 0.
        var rfMode = settingsRfid?.RadioMode switch
        {
            RadioMode.Auto => clampedWidebandModeIndex,
            RadioMode.AutoFast => unclampedModeIndex,
            RadioMode.HighestThroughput => autoModeIndex,
            _ => systemConfiguredModeIndex
        };

        airProtocolTagInventoryCommandSettings.C1G2RfControl = new C1G2RfControlParameter
        {
            ModeIndex = rfMode
        };
        
        return antennaConfiguration;
    }

    /// <summary>
    /// Takes the base RO spec and requests RF phase angle in tag reports, which
    /// ProcessTagReportData reads back. Assigning the list replaces any custom extensions the base
    /// report spec carried.
    /// </summary>
    internal override RoSpecParameter GetRoSpecParameter(uint roSpecId, SettingsRoot settings)
    {
        var roSpecParameter = base.GetRoSpecParameter(roSpecId, settings);
        
        roSpecParameter.RoReportSpec.CustomExtensionPointList = new List<CustomParameter>
        {
            new ImpinjTagReportContentSelectorParameter
            {
                EnableRfPhaseAngle = new ImpinjEnableRfPhaseAngleParameter
                {
                    RfPhaseAngleMode = ImpinjRfPhaseAngleModeEnum.Enabled
                }
            }
        };

        return roSpecParameter;
    }

    /// <summary>
    /// The base conversion is tried first. Only when it returns null is the vendor authenticate
    /// result handled, and every other op spec result type gives null.
    /// </summary>
    internal override RfidAccessResultParameters? ConvertOpSpecResultToAction(ReadPointObservation? observation, string? triggerId, LlrpParameter opSpecResult)
    {
        var parentValue = base.ConvertOpSpecResultToAction(observation, triggerId, opSpecResult);
        if (parentValue is not null)
        {
            return parentValue;
        }    

        var action = new RfidAccessResultParameters
        {
            AccessedEpc = observation?.Epc
        };

        if (opSpecResult is ImpinjAuthenticateOpSpecResultParameter authenticateOpSpecResult)
        {
            action.Operation = RfidAccessOperationType.Authenticate;
            // The tag's authentication response is returned as hex text. Unmapped result codes
            // become Unknown.
            action.AuthenticationResponse = authenticateOpSpecResult.Response.ToHexString();
            action.Result = authenticateOpSpecResult.Result switch
            {
                ImpinjAuthenticateResultTypeEnum.Success => RfidAccessResultType.Success,
                ImpinjAuthenticateResultTypeEnum.InsufficientPower => RfidAccessResultType.TagInsufficientPowerError,
                ImpinjAuthenticateResultTypeEnum.NotSupportedError => RfidAccessResultType.TagNotSupportedError,
                ImpinjAuthenticateResultTypeEnum.NonSpecificTagError => RfidAccessResultType.TagNonSpecificError,
                ImpinjAuthenticateResultTypeEnum.NonSpecificReaderError => RfidAccessResultType.ReaderNonSpecificError,
                ImpinjAuthenticateResultTypeEnum.NoResponseFromTag => RfidAccessResultType.ReaderNoResponseFromTagError,
                _ => RfidAccessResultType.Unknown
            };
            return action;
        }

        return null;
    }

    internal override List<LlrpParameter> GetOpSpecResultList(TagReportDataParameter? tagReportData)
    {
        var opSpecResultList = base.GetOpSpecResultList(tagReportData);

        // Only the first authenticate result in the report's custom extensions is added, so one
        // report carries at most one vendor authenticate result.
        var customParameter = tagReportData?.CustomExtensionPointList?.FirstOrDefault(p => p is ImpinjAuthenticateOpSpecResultParameter);
        if (customParameter is not null)
        {
            opSpecResultList.Add(customParameter);
        }
        
        return opSpecResultList;
    }

    /// <summary>
    /// A report the base rejects stays rejected. Otherwise the phase angle in radians from the
    /// first phase parameter, if present, is copied to the observation.
    /// </summary>
    internal override ReadPointObservation? ProcessTagReportData(TagReportDataParameter tagReportData)
    {
        var parentValue = base.ProcessTagReportData(tagReportData);
        if (parentValue is null)
        {
            return null;
        }

        var customParameter = tagReportData.CustomExtensionPointList?.FirstOrDefault(p => p is ImpinjRfPhaseAngleParameter);

        if (customParameter is not null)
        {
            parentValue.Phase = ((ImpinjRfPhaseAngleParameter)customParameter).PhaseAngleInRadians;
        }

        return parentValue;
    }

    /// <summary>
    /// Reads the NTP status through rshell and raises OnNtpInformationChanged with the first static
    /// server and the sync flag. When the command fails, both are reported as null.
    /// </summary>
    public Task NtpSynchronisedCheck()
    {
        try
        {
            if (RShellSend("show network ntp", out var networkNtp))
            {
                var networkNtpParsed = ParseRShellReply(networkNtp);

                networkNtpParsed.TryGetValue("NtpServerStatic1Address", out var ntpServer);

                bool? enabled = null;
                // bool.TryParse accepts "true" or "false" in any letter case. Any other text, or a
                // missing key, leaves the flag null rather than false.
                if (networkNtpParsed.TryGetValue("ServiceEnabled", out var enabledString) && bool.TryParse(enabledString, out var enabledBool))
                {
                    enabled = enabledBool;
                }

                bool? synchronized = null;
                if (networkNtpParsed.TryGetValue("Synchronized", out var synchronizedString) && bool.TryParse(synchronizedString, out var synchronizedBool))
                {
                    synchronized = synchronizedBool;
                }
                
                log.Information("NTP enabled: {Enabled}, server: {NtpServer}, synchronized: {Synchronized}",
                    enabled, ntpServer, synchronized);

                // The server list always has one entry here, and that entry is null when the reply
                // lacks NtpServerStatic1Address.
                OnNtpInformationChanged?.Invoke(new List<string?>
                {
                    ntpServer,
                }, synchronized);
            }
            else
            {
                OnNtpInformationChanged?.Invoke(null, null);
            }
        }
        catch (OperationCanceledException)
        {
            log.Information("Getting NTP information by RShell was canceled");
        }
        catch (Exception ex)
        {
            log.Error(ex, "Exception in getting NTP information by RShell");
        }
        
        return Task.CompletedTask;
    }

    public override async ValueTask DisposeAsync()
    {
        log.Information("Disposing Impinj reader...");

        // The blink loop is stopped before the LEDs are switched off, so it cannot light them
        // again afterwards.
        StopBlinkingLed();

        SetLed(0, 0, 0);

        // The null-conditional call covers the on-reader case, where no SSH client was created.
        rShellClient?.Dispose();
        
        await base.DisposeAsync();
        
        log.Information("Impinj reader disposed");
    }
    
    /// <summary>
    /// Inverse of the region switch in Connect, and the two must be kept in step. Where Connect maps
    /// several IDs to one regulation (e.g. 14 and 29, or 0, 23, 26 and 27), the lowest ID is given.
    /// ApplySettings only calls this for regulations Connect added, so "255" is reached only if the
    /// two lists differ.
    /// </summary>
    private static string RegulationToString(FrequencyRegulationEnum regulation)
    {
        // The returned string is both the argument of "config system region" and the value
        // compared with OperatingRegion in ApplySettings.
        var regulationString = regulation switch
        {
            FrequencyRegulationEnum.FccSection15_247_B => "0",
            FrequencyRegulationEnum.China_920 => "3",
            FrequencyRegulationEnum.EU_EN_300_220_V2_1_2 => "7",
            FrequencyRegulationEnum.Thailand_920 => "8",
            FrequencyRegulationEnum.Japan_916_HighPower => "9",
            FrequencyRegulationEnum.Etsi302208_865 => "14",
            FrequencyRegulationEnum.EU_EN_300_440_V3_1_1 => "15",
            FrequencyRegulationEnum.Brazil_902 => "16",
            FrequencyRegulationEnum.NewZealand_920 => "17",
            FrequencyRegulationEnum.India_865_4Channels_Impinj => "19",
            FrequencyRegulationEnum.Vietnam_918 => "20",
            FrequencyRegulationEnum.Australia_920_HighPower => "21",
            FrequencyRegulationEnum.Singapore_920_HighPower => "22",
            FrequencyRegulationEnum.Korea_917_LowPower => "24",
            FrequencyRegulationEnum.Indonesia_923 => "25",
            FrequencyRegulationEnum.Taiwan_922 => "28",
            FrequencyRegulationEnum.Philippines_918 => "30",
            _ => "255"
        };

        // The warning is logged here, but "255" is still returned to the caller.
        if (regulationString == "255")
        {
            Log.Warning("Invalid or unused regulation value: {Regulation}", regulation);
        }

        return regulationString;
    }
}
