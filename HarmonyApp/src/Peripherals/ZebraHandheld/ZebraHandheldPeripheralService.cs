using System.Globalization;
using HarmonyApp.Peripherals.ZebraHandheld.Commands;
using HarmonyApp.Peripherals.ZebraHandheld.Models;
using HarmonyApp.Platforms.Android.Transport;
using HarmonyCommon.Constants;
using HarmonyCommon.Enums;
using HarmonyCommon.Extensions;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using Serilog;

namespace HarmonyApp.Peripherals.ZebraHandheld;

/// <summary>
/// Peripheral service for the Zebra handheld RFID readers (RFD40, RFD8500, RFD2000/MC3300R) speaking the Zebra ASCII
/// command set. Each command is one line; the reader answers with lines of "key:value" pairs separated by commas,
/// closed by a line carrying Status. Tag reports ("EPC") during inventory and trigger notifications ("TriggerEvent")
/// arrive unsolicited.
/// </summary>
public class ZebraHandheldPeripheralService(ITransport transport)
    : GenericPeripheralService(transport),
        IPeripheralRfidInterface,
        IPeripheralHandheldTriggerInterface
{
    private const string StatusOk = "OK";

    /// <summary>The access criteria set by SetAccessCriteria are filter set 1 (.q1/.a1/...).</summary>
    private const uint AccessCriteriaIndex = 1;

    /// <summary>The EPC starts after the CRC and PC words of the EPC bank.</summary>
    private const uint EpcFilterBitPosition = 32;

    private static readonly ILogger Log = Serilog.Log.ForContext<ZebraHandheldPeripheralService>();

    /// <summary>Region codes of the reader and the frequency regulation each stands for.</summary>
    private static readonly Dictionary<string, FrequencyRegulationEnum> RegionRegulations = new(StringComparer.OrdinalIgnoreCase)
    {
        ["EU"] = FrequencyRegulationEnum.Etsi302208_865,
        ["US"] = FrequencyRegulationEnum.FccSection15_247_B,
        ["USA"] = FrequencyRegulationEnum.FccSection15_247_B,
        ["AUS"] = FrequencyRegulationEnum.Australia_920_HighPower,
        ["BRA"] = FrequencyRegulationEnum.Brazil_902,
        ["CHN"] = FrequencyRegulationEnum.China_920,
        ["IND"] = FrequencyRegulationEnum.India_865_3Channels_Zebra,
    };

    /// <summary>Only one command is in flight, because one reply list receives the reply lines.</summary>
    private readonly SemaphoreSlim semaphoreSlim = new(1, 1);

    private List<Dictionary<string, string>>? replyLines;
    private TaskCompletionSource<string>? replyCompleted;
    private CancellationTokenSource? backgroundReceiverCancellationTokenSource;
    private Task? backgroundReceiverTask;

    /// <summary>Region code per supported regulation, from the reader's supported regions.</summary>
    private readonly Dictionary<FrequencyRegulationEnum, string> regulationRegionCodes = new();

    public RfidCapabilities RfidCapabilities { get; } = new()
    {
        AntennaCount = 1
    };

    public List<ZebraHandheldLinkProfile> LinkProfiles { get; private set; } = [];

    public bool RfidEnabled { get; private set; }

    /// <summary>Connects and sets the reader up: framing, capabilities, regions, link profiles, triggers, reports.</summary>
    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        if (!await base.Connect(cancellationToken))
        {
            return false;
        }

        cancellationToken.ThrowIfCancellationRequested();

        // The receiver must run before the first command, since replies reach commands only through it.
        backgroundReceiverCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        backgroundReceiverTask = BackgroundReceiver(backgroundReceiverCancellationTokenSource.Token);

        // A built-in reader (RFID manager service) has its trigger on the device: its keys come as key events.
        if (Transport!.TransportParameters is AndroidZebraRfidManagerTransportParameters)
        {
            KeyEventBroadcastReceiver.AddKeyEventCallback(this, OnKeyEvent);
        }

        await SendCommand(new ZebraCommandProtocolConfig(), cancellationToken);

        var capabilities = new ZebraCommandGetCapabilities(await SendCommand(new ZebraCommandGetCapabilities(), cancellationToken));
        Log.Information("Capabilities: {@Capabilities}", capabilities);
        // Power is given in tenths of a dBm.
        RfidCapabilities.MinimumOutputPowerInDbm = capabilities.MinPower / 10m;
        RfidCapabilities.MaximumOutputPowerInDbm = capabilities.MaxPower / 10m;

        var version = new ZebraCommandGetVersion(await SendCommand(new ZebraCommandGetVersion(), cancellationToken));
        Log.Information("Version information: {@Version}", version);

        var regions = new ZebraCommandGetAllSupportedRegions(await SendCommand(new ZebraCommandGetAllSupportedRegions(), cancellationToken));
        // Cleared on every connect, so a reconnect to a reader of another region keeps nothing of the previous one.
        RfidCapabilities.SupportedFrequencyRegulations = [];
        regulationRegionCodes.Clear();
        foreach (var (regionCode, name) in regions.SupportedRegions)
        {
            if (!RegionRegulations.TryGetValue(regionCode, out var regulation))
            {
                Log.Information("Unsupported region {RegionCode} ({Name})", regionCode, name);
                continue;
            }

            RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(regulation);
            regulationRegionCodes.TryAdd(regulation, regionCode);
        }

        LinkProfiles = new ZebraCommandGetSupportedLinkProfiles(
            await SendCommand(new ZebraCommandGetSupportedLinkProfiles(), cancellationToken)).LinkProfiles;
        Log.Information("{Count} link profiles supported", LinkProfiles.Count);

        // Reading is started and stopped by the app only; the trigger is reported instead.
        await SendCommand(new ZebraCommandSetStartTrigger(), cancellationToken);
        await SendCommand(new ZebraCommandSetStopTrigger(), cancellationToken);
        await SendCommand(new ZebraCommandSetReportConfig { IncPc = true, IncRssi = true }, cancellationToken);
        await SendCommand(new ZebraCommandSetUniqueReport { Enable = false }, cancellationToken);

        Log.Information("Completed connection sequence");

        return true;
    }

    protected override async Task Disconnect(CancellationToken cancellationToken)
    {
        KeyEventBroadcastReceiver.RemoveKeyEventCallBack(this);

        backgroundReceiverCancellationTokenSource?.Cancel();
        if (backgroundReceiverTask != null)
        {
            await backgroundReceiverTask;
        }

        // The peripheral manager reports reading as stopped when a reader disconnects.
        RfidEnabled = false;

        Log.Information("Zebra handheld reader disconnected");

        await base.Disconnect(cancellationToken);
    }

    public override async Task ApplySettings(SettingsRoot harmonySettings)
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        var settingsRfid = harmonySettings?.Rfid;

        // Without a configured power the maximum is used.
        var power = settingsRfid?.OutputPower != null
            ? ValidateOutputPower(RfidCapabilities, settingsRfid.OutputPower.Value)
            : RfidCapabilities.MaximumOutputPowerInDbm;
        await SendCommand(new ZebraCommandSetAntennaConfiguration
        {
            Power = power == null ? null : (int)Math.Round(power.Value * 10)
        }, RunCancellationToken);

        await SendCommand(new ZebraCommandSetQueryParams
        {
            Session = settingsRfid?.Session,
            Target = settingsRfid?.Target,
            Population = settingsRfid?.TagPopulationEstimate
        }, RunCancellationToken);

        var requestedRegulation = settingsRfid?.RegulationAndFrequencies?.FrequencyRegulation;
        if (requestedRegulation != null && regulationRegionCodes.TryGetValue(requestedRegulation.Value, out var regionCode))
        {
            var region = new ZebraCommandGetRegion(await SendCommand(new ZebraCommandGetRegion { RegionCode = regionCode }, RunCancellationToken));

            var regulationConfiguration = RfidRegulatory.FrequencyRegulations.Find(item => item.FrequencyRegulation == requestedRegulation);
            var selectedFrequencies = settingsRfid!.RegulationAndFrequencies!.ActiveFrequencies ?? [];

            // Channels are the region's frequencies in kHz; only those selected are enabled, where the regulation
            // lets channels be chosen.
            string? enabledChannels = null;
            if (selectedFrequencies.Count > 0 && regulationConfiguration?.AllowChannelSelection == true && region.SupportedChannels != null)
            {
                enabledChannels = string.Join(",", region.SupportedChannels
                    .Where(channel => selectedFrequencies.Contains(channel / 1000m)));
            }

            await SendCommand(new ZebraCommandSetRegulatory
            {
                Region = regionCode,
                Hopping = region.HoppingConfigurable ? true : null,
                EnabledChannels = enabledChannels
            }, RunCancellationToken);
        }

        await SendCommand(new ZebraCommandChangeConfig { Mode = ChangeConfigMode.SaveConfig }, RunCancellationToken);
    }

    public async Task RfidStartReading()
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        // Tag lines are taken as observations from here on, so this is set before the command.
        SetRfidEnabled(true);
        var inventory = new ZebraCommandInventory();
        await SendCommand(inventory, RunCancellationToken);
        if (inventory.Status != StatusOk)
        {
            SetRfidEnabled(false);
        }
    }

    public async Task RfidStopReading()
    {
        if (ConnectionState != ConnectionStateEnum.Connected || !RfidEnabled)
        {
            return;
        }

        await SendCommand(new ZebraCommandAbort(), RunCancellationToken);
        SetRfidEnabled(false);
    }

    /// <summary>
    /// Selects the target tag with access criteria 1, then reads, writes or kills it.
    /// </summary>
    public async Task RfidAccess(string triggerId, RfidAccessParameters rfidAccessParameters)
    {
        if (ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        if (rfidAccessParameters.Read == null && rfidAccessParameters.Write == null && rfidAccessParameters.Kill == null)
        {
            Log.Warning("RFID access operation not supported by the reader");
            return;
        }

        var targetEpc = rfidAccessParameters.TargetEpc?.Hexadecimal;
        var target = targetEpc ?? rfidAccessParameters.TargetTid?.Hexadecimal;
        var result = new RfidAccessResultParameters
        {
            AccessedEpc = rfidAccessParameters.TargetEpc,
            Operation = rfidAccessParameters.Read != null ? RfidAccessOperationType.Read
                : rfidAccessParameters.Write != null ? RfidAccessOperationType.Write
                : RfidAccessOperationType.Kill,
            Result = RfidAccessResultType.Pending
        };

        try
        {
            await SendCommand(new ZebraCommandSetAccessCriteria
            {
                FilterBank = targetEpc != null ? MemoryBank.Epc : MemoryBank.Tid,
                FilterMaskPosition = targetEpc != null ? EpcFilterBitPosition : 0,
                FilterData = target,
                FilterDataLength = (target?.Length ?? 0) * 4,
                FilterMask = new string('F', target?.Length ?? 0)
            }, RunCancellationToken);

            // The peripheral manager turns every write (EPC, passwords) into the raw write of Write.Custom.
            ZebraCommand command = rfidAccessParameters.Read != null
                ? new ZebraCommandRead
                {
                    Password = rfidAccessParameters.AccessPassword,
                    MemoryBank = rfidAccessParameters.Read.MemoryBank,
                    Offset = rfidAccessParameters.Read.WordPointer,
                    Length = rfidAccessParameters.Read.WordCount
                }
                : rfidAccessParameters.Write != null
                    ? new ZebraCommandWrite
                    {
                        Password = rfidAccessParameters.AccessPassword,
                        MemoryBank = rfidAccessParameters.Write.Custom?.MemoryBank,
                        Offset = rfidAccessParameters.Write.Custom?.WordPointer,
                        Data = rfidAccessParameters.Write.Custom?.Data,
                        AccessCriteriaIndex = AccessCriteriaIndex
                    }
                    : new ZebraCommandKill
                    {
                        Password = rfidAccessParameters.KillPassword,
                        AccessCriteriaIndex = AccessCriteriaIndex
                    };

            var tag = (await SendCommand(command, RunCancellationToken)).FirstOrDefault(l => l.ContainsKey("EPC"));
            // An accepted command that reports no tag did not find the target.
            result.Result = command.Status != StatusOk ? RfidAccessResultType.ReaderNonSpecificError
                : tag == null ? RfidAccessResultType.ReaderNoTagFoundError
                : RfidAccessResultType.Success;
            if (tag != null)
            {
                result.AccessedEpc = new Epc(tag["EPC"]);
                Log.Information("Access {Command} on {Epc}: {@Reply}", command.Command, tag["EPC"], tag);
            }
        }
        catch (TimeoutException)
        {
            result.Result = RfidAccessResultType.ReaderTimeoutError;
        }

        OnRfidAccessResult?.Invoke(DateTime.UtcNow, triggerId, result);
    }

    /// <summary>Background receiver for all lines: notifications, tag reports and replies to the command in flight.</summary>
    private async Task BackgroundReceiver(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                var line = await Transport!.ReadLineFromReceiveChannel(cancellationToken);
                Log.Verbose("RX Zebra: {Line}", line);

                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                var values = ParseLine(line);

                if (values.TryGetValue("TriggerEvent", out var triggerEvent))
                {
                    OnHandheldTrigger?.Invoke(new HandheldTriggerParameters
                    {
                        Pressed = triggerEvent.Equals("pressed", StringComparison.OrdinalIgnoreCase),
                        Description = triggerEvent
                    });
                    continue;
                }

                // While inventory runs, tag lines are observations, whichever command is in flight.
                if (RfidEnabled && values.ContainsKey("EPC"))
                {
                    HandleTag(values);
                    continue;
                }

                if (replyLines == null)
                {
                    Log.Information("No command waiting for line: {Line}", line);
                    continue;
                }

                if (values.TryGetValue("Status", out var status))
                {
                    replyCompleted?.TrySetResult(status);
                    continue;
                }

                replyLines.Add(values);
            }
            catch (OperationCanceledException)
            {
                Log.Information("BackgroundReceiver canceled");
                break;
            }
            catch (Exception e)
            {
                // The link is gone; the transport's error disconnects the peripheral.
                Log.Error(e, "Error in receiving from the reader: {Message}", e.Message);
                break;
            }
        }
    }

    /// <summary>"key:value,key:value" into a dictionary; a value keeps any further colons.</summary>
    private static Dictionary<string, string> ParseLine(string line)
    {
        var values = new Dictionary<string, string>();
        foreach (var pair in line.Trim().Split(','))
        {
            var separator = pair.IndexOf(':');
            if (separator > 0)
            {
                values[pair[..separator].Trim()] = pair[(separator + 1)..].Trim();
            }
        }

        return values;
    }

    private void HandleTag(Dictionary<string, string> values)
    {
        try
        {
            var pc = values.TryGetValue("PC", out var pcText) ? ushort.Parse(pcText, NumberStyles.HexNumber) : (ushort)0;
            var observation = new ReadPointObservation
            {
                Timestamp = DateTime.UtcNow,
                Epc = new Epc(values["EPC"], new PcWord(pc)),
                Rssi = values.TryGetValue("RSSI", out var rssi) ? decimal.Parse(rssi, CultureInfo.InvariantCulture) : null
            };

            OnObservations?.Invoke([observation]);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error in parsing tag line");
        }
    }

    private void OnKeyEvent(int keyCode, bool pressed)
    {
        OnHandheldTrigger?.Invoke(new HandheldTriggerParameters
        {
            Pressed = pressed,
            Description = keyCode.ToString(CultureInfo.InvariantCulture)
        });
    }

    private void SetRfidEnabled(bool enabled)
    {
        if (RfidEnabled == enabled)
        {
            return;
        }

        RfidEnabled = enabled;
        OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters
        {
            Enabled = enabled
        });
    }

    /// <summary>
    /// Sends the command and waits (10 s at most) for its Status line; returns the reply lines before it and sets the
    /// command's Status. A Status other than OK is logged.
    /// </summary>
    private async Task<List<Dictionary<string, string>>> SendCommand(ZebraCommand command, CancellationToken cancellationToken)
    {
        await semaphoreSlim.WaitAsync(cancellationToken);

        var lines = new List<Dictionary<string, string>>();
        var completed = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var timeOutTask = Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);

        // Set before writing so that a fast reply is already routed to this command.
        replyLines = lines;
        replyCompleted = completed;

        try
        {
            var commandLine = command.Serialize();
            Log.Information("TX Zebra: {Command}", commandLine);

            await Transport!.WriteToTransmitChannel(System.Text.Encoding.ASCII.GetBytes(commandLine + "\r\n"), cancellationToken);

            await Task.WhenAny(completed.Task, timeOutTask);

            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException("Receiving is canceled in receiving specific command");
            }

            if (!completed.Task.IsCompleted)
            {
                throw new TimeoutException($"Time-out in receiving reply to {command.Command}");
            }

            command.Status = completed.Task.Result;
            if (command.Status != StatusOk)
            {
                Log.Warning("Reader replied {Status} to {Command}", command.Status, commandLine);
            }

            return lines;
        }
        finally
        {
            replyLines = null;
            replyCompleted = null;
            semaphoreSlim.Release();
        }
    }

    public event Action<DateTime, RfidEnabledParameters>? OnRfidEnabledChanged;

    public event Action<List<ReadPointObservation>>? OnObservations;

    public event Action<DateTime, string, RfidAccessResultParameters>? OnRfidAccessResult;

    public event Action<DateTime, RfidStartReadingResultParameters>? OnCannotStartReadingBecauseCharging
    {
        // The reader does not report charging, so this is never raised.
        add { }
        remove { }
    }

    public event Action<AntennaConnectionStatus> OnAntennaConnectionStatusChange = _ => { };

    public event Action<HandheldTriggerParameters>? OnHandheldTrigger;
}
