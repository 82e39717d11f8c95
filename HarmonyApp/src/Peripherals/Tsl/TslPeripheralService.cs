/*
 * Drives a TSL handheld reader over a line-based ASCII protocol and exposes its RFID inventory,
 * barcode scanning, trigger, battery and sound features through the peripheral interfaces. Connect
 * starts a background receiver that reads lines from the transport, and then runs a setup sequence
 * of commands. Every command goes through SendAndReceiveSpecificCommand. It admits one command at
 * a time, publishes that command's responder in a shared field for the receiver to feed, and waits
 * up to 10 seconds for completion. Inventory runs as a background loop of single rounds whose tag
 * reports become observation events, while switch lines skip the responder and become trigger
 * events.
 */
using HarmonyCommon.Constants;
using HarmonyCommon.Enums;
using HarmonyCommon.Extensions;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Rfid;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Models;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using Serilog;
using TechnologySolutions.Rfid.AsciiProtocol;
using TechnologySolutions.Rfid.AsciiProtocol.Commands;
using InventoryCommand = TechnologySolutions.Rfid.AsciiProtocol.Commands.InventoryCommand;
using TriState = TechnologySolutions.Rfid.AsciiProtocol.TriState;

namespace HarmonyApp.Peripherals.Tsl;

/// <summary>
/// Peripheral service for the TSL reader
/// </summary>
public class TslPeripheralService(ITransport transport)
    : GenericPeripheralService(transport),
        IPeripheralRfidInterface,
        IPeripheralHandheldTriggerInterface,
        IPeripheralBatteryInterface,
        IPeripheralBarcodeInterface,
        IPeripheralSoundInterface
{
    /// <summary>
    /// Responder of the command currently in flight. Only SendAndReceiveSpecificCommand sets and
    /// clears it; the background receiver and BatteryCheck read it. A non-null value therefore
    /// means a command is waiting for its reply.
    /// </summary>
    private IAsciiCommandSynchronousResponder? asciiResponder;

    /// <summary>
    /// Output power range used by ApplySettings: 29 dBm is the default when no power is configured.
    /// SupportedFrequencyRegulations is replaced on every Connect from the reader's reported
    /// region.
    /// </summary>
    public RfidCapabilities RfidCapabilities { get; } = new()
    {
        MinimumOutputPowerInDbm = 10,
        MaximumOutputPowerInDbm = 29
    };

    private static readonly ILogger Log = Serilog.Log.ForContext<TslPeripheralService>();

    /// <summary>
    /// Admits one command at a time, because there is only one asciiResponder slot for the receiver
    /// to route replies into.
    /// </summary>
    private readonly SemaphoreSlim semaphoreSlim = new(1, 1);

    private CancellationTokenSource? inventoryCancellationTokenSource;
    private CancellationTokenSource? backgroundReceiverCancellationTokenSource;
    private Task? backgroundReceiverTask;
    private Task? inventoryProcessTask;
    /// <summary>
    /// Set by the barcode event handler and read in BarcodeRead's continuation to decide whether
    /// OnNoBarcodeRead fires.
    /// </summary>
    private bool barcodeReceived;
    /// <summary>
    /// Read by the inventory loop's exit condition. Because the loop is do-while, true means
    /// exactly one round per RfidStartReading.
    /// </summary>
    private bool automaticallyStop;
    /// <summary>
    /// Set by BatteryCheck while a command is in flight; only the inventory loop reads it, after
    /// each round.
    /// </summary>
    private bool batteryStatusShouldBeChecked;

    #region overrides

    /// <summary>
    /// Connect to hardware
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    protected override async Task<bool> Connect(CancellationToken cancellationToken)
    {
        // A failed base connection returns false before any receiver or command is started.
        if (!await base.Connect(cancellationToken))
        {
            return false;
        }

        cancellationToken.ThrowIfCancellationRequested();

        // Linked so that either the caller's token or Disconnect's Cancel stops the receiver.
        this.backgroundReceiverCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // Started before the first command because SendAndReceiveSpecificCommand only completes
        // when this receiver feeds reply lines to the responder; without it every command would
        // time out after 10 seconds.
        this.backgroundReceiverTask = this.BackgroundReceiver(this.backgroundReceiverCancellationTokenSource.Token);

        // Initialize the TSL reader
        var factoryDefaultsCommand = new FactoryDefaultsCommand();
        // Sent first, so the settings that follow are applied on top of the reader's defaults
        // rather than on leftover state. The setup commands use CancellationToken.None, so the
        // connect token cannot interrupt them, but a TimeoutException from any of them propagates
        // out of Connect.
        await this.SendAndReceiveSpecificCommand(factoryDefaultsCommand, CancellationToken.None);

        var versionInformationCommand = new VersionInformationCommand();
        await this.SendAndReceiveSpecificCommand(versionInformationCommand, CancellationToken.None);

        Log.Information("Version information: {@VersionInformation}", versionInformationCommand);

        await this.GetBatteryStatus();

        var showRegionCommand = new ShowRegionCommand();
        await this.SendAndReceiveSpecificCommand(showRegionCommand, CancellationToken.None);

        Log.Information("Region information: {@RegionInformation}", showRegionCommand);

        // Rebuilt empty on each connect so a region from an earlier connection does not remain.
        this.RfidCapabilities.SupportedFrequencyRegulations =
        [
        ];
        // Only "eu" and "us" map to a regulation; any other value leaves the list empty and is
        // logged.
        switch (showRegionCommand.Region)
        {
            case "eu":
                this.RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.Etsi302208_865);
                break;
            case "us":
                this.RfidCapabilities.SupportedFrequencyRegulations.AddIfNotExists(FrequencyRegulationEnum.FccSection15_247_B);
                break;
            default:
                Log.Warning("Unsupported region {Region}", showRegionCommand.Region);
                break;
        }

        var timeCommand = new TimeCommand
        {
            Time = DateTime.UtcNow
        };
        await this.SendAndReceiveSpecificCommand(timeCommand, CancellationToken.None);

        // Both press actions are set to no action, so the reader itself does nothing when the
        // switch is pressed.
        var switchActionCommand = new SwitchActionCommand
        {
            AsynchronousReportingEnabled = TriState.Disable,
            IsHapticFeedbackEnabled = TriState.Disable,
            SinglePressAction = SwitchAction.NoAction,
            DoublePressAction = SwitchAction.NoAction,
            SinglePressRepeatDelay = 10,
            DoublePressRepeatDelay = 10
        };
        await this.SendAndReceiveSpecificCommand(switchActionCommand, CancellationToken.None);

        var alertCommand = new AlertCommand
        {
            BuzzerEnabled = TriState.Disable,
            BuzzerTone = BuzzerTone.High
        };
        await this.SendAndReceiveSpecificCommand(alertCommand, CancellationToken.None);

        var alertCommand2 = new AlertCommand
        {
            BuzzerEnabled = TriState.Enable,
            TakeNoAction = true,
            VibrateEnabled = TriState.Enable
        };
        await this.SendAndReceiveSpecificCommand(alertCommand2, CancellationToken.None);

        Log.Information("Completed connection sequence");

        return true;
    }

    /// <summary>
    /// Background receiver for all lines
    /// </summary>
    /// <param name="cancellationToken"></param>
    private async Task BackgroundReceiver(CancellationToken cancellationToken)
    {
        // ReSharper disable once MethodSupportsCancellation
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                var line = await this.Transport.ReadLineFromReceiveChannel(cancellationToken);
                Log.Verbose("RX TSL: {Line}", line);

                var asciiResponseLine = new AsciiResponseLine(line);

                // Switch lines are handled here and never reach the responder, so a trigger press
                // during a pending command does not disturb that command's reply.
                if (asciiResponseLine.Header == "SW")
                {
                    Log.Information("RX TSL: {Line}", line);

                    this.HandleAsyncTrigger(asciiResponseLine);

                    continue;
                }

                // Lines with no command in flight have nowhere to go; non-empty ones are logged
                // and dropped.
                if (this.asciiResponder != null)
                {
                    // The second argument passes whether the raw line had any text.
                    this.asciiResponder?.ProcessReceivedLine(asciiResponseLine, !string.IsNullOrEmpty(line));
                }
                else
                {
                    if (!string.IsNullOrEmpty(asciiResponseLine.FullLine))
                    {
                        Log.Information("Ascii responder not available for response line: {ResponseLine}", asciiResponseLine.FullLine);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Information("BackgroundReceiver canceled");
                // Cancellation ends the loop normally.
                break;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error in processing received data: {Message}", e.Message);
                // Any other error ends the receiver task faulted; Disconnect awaits it and logs
                // that error.
                throw;
            }
        }
    }

    /// <summary>
    /// Handle async trigger
    /// </summary>
    /// <param name="responseLine"></param>
    private void HandleAsyncTrigger(IAsciiResponseLine responseLine)
    {
        string? description = null;
        bool pressed = false;

        // Any value other than "off", including an empty one, counts as pressed, and that value is
        // passed on as the description; "off" gives released with a null description.
        if (responseLine.Value != "off")
        {
            pressed = true;
            description = responseLine.Value;
        }

        this.OnHandheldTrigger?.Invoke(new HandheldTriggerParameters
        {
            Pressed = pressed,
            Description = description
        });
    }

    /// <summary>
    /// Disconnect from hardware
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    protected override async Task Disconnect(CancellationToken cancellationToken)
    {
        // If we were running stop the receiver
        this.backgroundReceiverCancellationTokenSource?.Cancel();

        // Awaits the receiver so that no line is processed after base.Disconnect runs. An
        // exception the receiver rethrew is logged here and does not stop the disconnect.
        if (this.backgroundReceiverTask != null)
        {
            try
            {
                await this.backgroundReceiverTask;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Background receiver ended with an error");
            }
        }

        // The inventory loop checks this token only between rounds, so a round in flight still
        // finishes or times out on its own.
        this.inventoryCancellationTokenSource?.Cancel();

        Log.Information("TSL reader disconnected");

        // The base disconnect runs last, after the receiver has stopped.
        await base.Disconnect(cancellationToken);
    }

    #endregion

    #region actions

    public bool SupportsAutomaticStop => true;

    public bool RfidEnabled { get; private set; }

    /// <summary>
    /// Does nothing unless connected. Settings that arrive before a connection are not stored here,
    /// but automaticallyStop is only updated on this path.
    /// </summary>
    public override async Task ApplySettings(SettingsRoot harmonySettings)
    {
        if (this.ConnectionState == ConnectionStateEnum.Connected)
        {
            var settingsRfid = harmonySettings?.Rfid;
            this.automaticallyStop = settingsRfid?.AutomaticallyStop ?? false;

            // TakeNoAction sends these parameters without running an inventory. The rounds in
            // InventoryProcess set only QueryTarget, so power, session and Q algorithm come from
            // this stored configuration.
            var inventoryCommand = new InventoryCommand
            {
                IncludeTransponderRssi = TriState.Disable,
                IncludeChannelFrequency = TriState.Disable,
                IncludePC = TriState.Disable,
                IncludeDateTime = TriState.Disable,
                InventoryOnly = TriState.Disable,
                QAlgorithm = QAlgorithm.Fixed,
                TakeNoAction = true
            };

            if (settingsRfid != null && settingsRfid.Session.HasValue)
            {
                // Session values outside the four listed ones keep the command's current
                // QuerySession.
                inventoryCommand.QuerySession = settingsRfid.Session switch
                {
                    Session.Session0 => QuerySession.S0,
                    Session.Session1 => QuerySession.S1,
                    Session.Session2 => QuerySession.S2,
                    Session.Session3 => QuerySession.S3,
                    _ => inventoryCommand.QuerySession
                };
            }

            // A configured power goes through ValidateOutputPower with the 10–29 dBm capabilities
            // and is cast to int. With no configured power, 29 dBm is used.
            if (settingsRfid?.OutputPower != null)
            {
                var dbm = ValidateOutputPower(this.RfidCapabilities, settingsRfid.OutputPower.Value);
                inventoryCommand.OutputPower = (int)dbm;
            }
            else if (this.RfidCapabilities.MaximumOutputPowerInDbm != null)
            {
                inventoryCommand.OutputPower = (int)this.RfidCapabilities.MaximumOutputPowerInDbm;
            }

            // Uses the run token, so this send can be cancelled; the setup commands in Connect
            // cannot be.
            await this.SendAndReceiveSpecificCommand(inventoryCommand, this.RunCancellationToken);

            var requestedRegulation = settingsRfid?.RegulationAndFrequencies?.FrequencyRegulation;

            if (requestedRegulation != null)
            {
                var regulationConfiguration =
                    RfidRegulatory.FrequencyRegulations.Find(item =>
                        item.FrequencyRegulation == requestedRegulation);

                var selectedFrequencies = settingsRfid?.RegulationAndFrequencies?.ActiveFrequencies ?? [];
                if (selectedFrequencies.Count > 0)
                {
                    if (regulationConfiguration.AllowChannelSelection)
                    {
                    }
                }
            }
        }
    }

    /// <summary>
    /// Run inventory
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task InventoryProcess(CancellationToken cancellationToken)
    {
        // Checked once at start; a disconnect during the loop is only noticed through the
        // inventory token or a timed-out round.
        if (this.ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        this.RfidEnabled = true;

        this.OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters
        {
            Enabled = true
        });

        var rfid = this.Settings?.Rfid;
        // Target A is the default. With Target.Ab the loop flips before each round, so the first
        // round queries B, then A, then B, and so on.
        var target = Target.A;

        // Only a plain A or B is taken as is; null or Ab starts from A.
        if (rfid?.Target is Target.A or Target.B)
        {
            target = rfid.Target.Value;
        }

        do
        {
            // if we have selected target, and target is Target.Ab we switch target A and B, looking for new tags
            if (rfid?.Target != null && rfid.Target == Target.Ab)
            {
                target = target == Target.A ? Target.B : Target.A;
            }

            // A new command object per round, so each round attaches its own TransponderReceived
            // handler and no handler outlives its round.
            var inventoryCommand = new InventoryCommand
            {
                QueryTarget = target == Target.A ? QueryTarget.A : QueryTarget.B,
            };

            inventoryCommand.TransponderReceived += (_, args) =>
            {
                try
                {
                    var epc = args.Transponder.Epc;

                    // Reports without an EPC are skipped.
                    if (string.IsNullOrEmpty(epc))
                    {
                        return;
                    }

                    // A missing PC word becomes 0.
                    var pc = new PcWord((ushort)(args.Transponder.Pc ?? 0));
                    var rssi = args.Transponder.Rssi;
                    var channelFrequency = args.Transponder.ChannelFrequency;
                    var timestamp = args.Transponder.Timestamp;

                    var observation = new ReadPointObservation
                    {
                        Timestamp = timestamp,
                        Epc = new Epc(epc, pc),
                        Rssi = rssi == null ? null : (decimal)rssi.Value,
                        Frequency = channelFrequency == null ? null : (decimal?)channelFrequency.Value
                    };

                    // Each tag is raised as its own one-element list as soon as it arrives, rather
                    // than batched per round.
                    this.OnObservations?.Invoke([observation]);
                }
                catch (Exception e)
                {
                    // Caught so that one bad report does not end the round or the loop.
                    Log.Error(e, "Error in parsing transponder");
                }
            };

            try
            {
                // CancellationToken.None lets a started round finish; cancellation is checked by
                // the loop condition after the round.
                await this.SendAndReceiveSpecificCommand(inventoryCommand, CancellationToken.None);
            }
            catch (TimeoutException e)
            {
                // A silent reader ends the loop here rather than retrying; the disabled state is
                // still raised below.
                Log.Warning(e, "Inventory round got no reply, stopping inventory");
                break;
            }

            if (this.batteryStatusShouldBeChecked)
            {
                // A battery request deferred by BatteryCheck during the round is served here,
                // between rounds, when the command slot is free.
                await this.GetBatteryStatus();
                this.batteryStatusShouldBeChecked = false;
            }
        } while (!cancellationToken.IsCancellationRequested && !this.automaticallyStop);

        // Reached after cancellation, automatic stop or a timed-out round, so listeners always see
        // the disabled state after those exits.
        this.RfidEnabled = false;

        this.OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters
        {
            Enabled = false
        });
    }

    /// <summary>
    /// Start reading
    /// </summary>
    /// <returns></returns>
    public Task RfidStartReading()
    {
        if (this.ConnectionState != ConnectionStateEnum.Connected)
        {
            return Task.CompletedTask;
        }

        // A fresh source per start, since a cancelled source cannot be reused.
        this.inventoryCancellationTokenSource = new CancellationTokenSource();

        // Not awaited: the loop runs in the background and the caller returns at once.
        // RfidStopReading later awaits this task.
        this.inventoryProcessTask = this.InventoryProcess(this.inventoryCancellationTokenSource.Token);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Stop reading
    /// </summary>
    public async Task RfidStopReading()
    {
        if (this.ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        // Tell inventory process to cancel
        this.inventoryCancellationTokenSource?.Cancel();

        if (this.inventoryProcessTask != null)
        {
            // Waits until the current round ends and the disabled event has been raised.
            await this.inventoryProcessTask;
        }
    }

    /// <summary>
    /// Trigger barcode read
    /// </summary>
    /// <returns></returns>
    public Task BarcodeRead()
    {
        if (this.ConnectionState != ConnectionStateEnum.Connected)
        {
            return Task.CompletedTask;
        }

        var barcodeCommand = new BarcodeCommand
        {
            UseAlert = TriState.Disable,
            IncludeDateTime = TriState.Enable,
            ScanTime = 5,
            IsBarcodeEscaped = TriState.Disable
        };
        // Reset before sending so a barcode from an earlier scan is not counted for this one.
        this.barcodeReceived = false;
        barcodeCommand.BarcodeReceived += this.BarcodeReadCommandOnBarcodeReceived;

        // No wait, we want others events to come while we are doing the barcode scan
        this.SendAndReceiveSpecificCommand(barcodeCommand, this.RunCancellationToken)
            .ContinueWith(t =>
            {
                // Runs once the command completes, times out or fails. A scan with no barcode
                // event, including one that failed, reports OnNoBarcodeRead.
                if (t.IsFaulted)
                {
                    Log.Error(t.Exception, "Exception in SendAndReceiveSpecificCommand");
                }

                if (!this.barcodeReceived)
                {
                    this.OnNoBarcodeRead?.Invoke();
                }
            });

        return Task.CompletedTask;
    }

    /// <summary>
    /// Marks the scan as successful before raising OnBarcodeRead, so the continuation in
    /// BarcodeRead sees it.
    /// </summary>
    private void BarcodeReadCommandOnBarcodeReceived(object? sender,
        BarcodeEventArgs barcodeEventArgs)
    {
        Log.Information("Barcode was read: {Barcode}", barcodeEventArgs.Barcode);
        this.barcodeReceived = true;

        this.OnBarcodeRead?.Invoke(new BarcodeActionParameters
        {
            Value = barcodeEventArgs.Barcode
        });
    }

    /// <summary>
    /// Trigger RFID access
    /// </summary>
    /// <param name="triggerId"></param>
    /// <param name="rfidAccessParameters"></param>
    /// <returns></returns>
    public Task RfidAccess(string triggerId, RfidAccessParameters rfidAccessParameters)
    {
        if (this.ConnectionState != ConnectionStateEnum.Connected)
        {
            return Task.CompletedTask;
        }

        Log.Warning("RFID Access not implemented");

        return Task.CompletedTask;
    }

    /// <summary>
    /// Send and wait for specific ascii command response
    /// </summary>
    /// <param name="asciiCommand"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task SendAndReceiveSpecificCommand(AsciiCommandBase asciiCommand,
        CancellationToken cancellationToken)
    {
        TaskCompletionSource<bool> correctMessageReceivedTask;

        // Waited outside the try, so a cancelled wait throws without reaching the finally and
        // never releases a slot it did not get.
        await this.semaphoreSlim.WaitAsync(cancellationToken);

        correctMessageReceivedTask = new TaskCompletionSource<bool>();

        // The token is also passed to the delay, so cancellation wakes the WhenAny below at once
        // instead of after 10 seconds.
        var timeOutTask = Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);

        // Published before the command is written so the receiver can route even the earliest
        // reply line to this command.
        this.asciiResponder = asciiCommand.Responder;

        asciiCommand.Response.CommandComplete += CommandCompleted;

        try
        {
            var commandString = asciiCommand.CommandLine();
            Log.Information("TX TSL: {Command}", commandString);

            // Each command is sent as one ASCII line ended by CR LF.
            var bytes =
                System.Text.Encoding.ASCII.GetBytes(
                    commandString + "\r\n");
            await this.Transport.WriteToTransmitChannel(bytes, cancellationToken);

            // Wait for either the success message to return or the time-out whichever happens first
            await Task.WhenAny(correctMessageReceivedTask.Task, timeOutTask);

            // Checked before the timeout because a cancelled delay also counts as completed; the
            // order keeps cancellation from being reported as a timeout.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException(
                    "Receiving is canceled in receiving specific command");
            }

            // Reached only if the reply did not arrive within 10 seconds, because otherwise the
            // completion task finished first.
            if (timeOutTask.IsCompleted)
            {
                throw new TimeoutException("Time-out in receiving specific command");
            }

            // Exit happily
        }
        catch (OperationCanceledException)
        {
            Log.Information("Sending and receiving command canceled");
            throw;
        }
        catch (Exception e)
        {
            Log.Warning(e, "Error in sending and receiving specific command");
            throw;
        }
        finally
        {
            Log.Debug("Removing handler for specific command");

            // The finally runs on success, timeout and failure alike, so the slot and responder
            // are always freed for the next command.
            asciiCommand.Response.CommandComplete -= CommandCompleted;

            this.asciiResponder = null;

            this.semaphoreSlim.Release();
        }

        return;

        // Raised by the library when the response reports completion; it wakes the WhenAny above.
        void CommandCompleted(object? o, EventArgs e)
        {
            Log.Information("RX TSL: {@Command}", asciiCommand.Response?.AcceptedHeaders);

            correctMessageReceivedTask.SetResult(true);
        }
    }

    /// <summary>
    /// Does nothing unless connected.
    /// </summary>
    public async Task BatteryCheck()
    {
        if (this.ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        // In case we are performing inventory, check status as soon as possible and before battery
        if (this.asciiResponder != null)
        {
            this.batteryStatusShouldBeChecked = true;
        }
        else
        {
            await this.GetBatteryStatus();
        }
    }

    /// <summary>
    /// Shared by Connect, BatteryCheck and the inventory loop. It updates both properties before
    /// raising OnBatteryStatusChanged, so handlers read fresh values.
    /// </summary>
    private async Task GetBatteryStatus()
    {
        if (this.ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        var batteryStatusCommand = new BatteryStatusCommand();
        // CancellationToken.None: the request cannot be cancelled and can only end by reply or the
        // 10-second timeout.
        await this.SendAndReceiveSpecificCommand(batteryStatusCommand, CancellationToken.None);

        this.BatteryLevel = batteryStatusCommand.BatteryLevel;
        // Any charge status other than Charging gives false.
        this.BatteryCharging = batteryStatusCommand.ChargeStatus == ChargeStatus.Charging;

        Log.Information("Battery level is at {BatteryLevel} and charging {Charging}",
            this.BatteryLevel, batteryStatusCommand.ChargeStatus);

        this.OnBatteryStatusChanged?.Invoke();
    }

    #endregion

    public int? BatteryLevel { get; private set; }

    public bool? BatteryCharging { get; private set; }

    #region events

    /// <summary>
    /// Raised with the UTC time at the start and end of each inventory run.
    /// </summary>
    public event Action<DateTime, RfidEnabledParameters>? OnRfidEnabledChanged;

    /// <summary>
    /// Each raise carries one observation, one per transponder report.
    /// </summary>
    public event Action<List<ReadPointObservation>>? OnObservations;

    public event Action<DateTime, string, RfidAccessResultParameters>? OnRfidAccessResult
    {
        add { }
        remove { }
    }

    public event Action<DateTime, RfidStartReadingResultParameters>? OnCannotStartReadingBecauseCharging;

    /// <summary>
    /// Raised from the receiver's task for each switch line.
    /// </summary>
    public event Action<HandheldTriggerParameters>? OnHandheldTrigger;

    public event Action? OnBatteryStatusChanged;

    public event Action? OnNoBarcodeRead;

    public event Action<BarcodeActionParameters>? OnBarcodeRead;

    #endregion

    #region Rfid capabilities

    /// <summary>
    /// Starts with an empty handler, so the field is never null.
    /// </summary>
    public event Action<AntennaConnectionStatus> OnAntennaConnectionStatusChange = _ => { };

    public async Task SoundPlay(SoundParameters soundParameters)
    {
        if (this.ConnectionState != ConnectionStateEnum.Connected)
        {
            return;
        }

        var alertCommand = new AlertCommand
        {
            BuzzerEnabled = TriState.Disable,
            VibrateEnabled = TriState.Disable
        };
        // Uses the run token, so the send is cancelled along with the run.
        await this.SendAndReceiveSpecificCommand(alertCommand, this.RunCancellationToken);
    }

    #endregion
}
