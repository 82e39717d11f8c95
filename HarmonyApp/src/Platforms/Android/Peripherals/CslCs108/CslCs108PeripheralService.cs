/*
 * Drives a Bluetooth LE handheld reader through CSLibrary's HighLevelInterface and exposes its
 * barcode scanner, RFID inventory, battery voltage and trigger button as peripheral events. The
 * constructor connects library callbacks to private handlers, which turn key, voltage, barcode and
 * tag-ranging notifications into this class's events. Connect looks the device up in the
 * Plugin.BLE discovery cache, connects it and hands it to the library. It then waits until the
 * radio reports a stop state, which marks RFID as ready. RfidStartReading configures inventory
 * from Settings and starts continuous tag ranging. RfidEnabled is set there and cleared by
 * RfidStopReading, and it also decides which voltage-to-capacity table the battery handler uses.
 */
using CSLibrary;
using CSLibrary.Barcode;
using CSLibrary.Barcode.Structures;
using CSLibrary.Events;
using CSLibrary.Notification;
using HarmonyApp.Platforms.Android.Transport;
using HarmonyCommon.Models.ElectronicProductCode;
using HarmonyCommon.Models.ReadPoints;
using HarmonyCommon.Models.ReadPoints.Actions;
using HarmonyCommon.Models.Readers;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Interfaces;
using HarmonyReaderCommon.Interfaces.PeripheralInterface;
using HarmonyReaderCommon.Peripherals.PeripheralManagement;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Serilog;
using System.Globalization;
using CSLibrary.Structures;

namespace HarmonyApp.Platforms.Android.Peripherals.CslCs108
{
    public class CslCs108PeripheralService : GenericPeripheralService, IPeripheralBarcodeInterface, IAsyncDisposable,
        IPeripheralRfidInterface, IPeripheralBatteryInterface, IPeripheralHandheldTriggerInterface
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<CslCs108PeripheralService>();

        /// <summary>
        /// The single library entry point, created in the constructor. Every barcode, RFID,
        /// notification and connection call in this class goes through it.
        /// </summary>
        private readonly HighLevelInterface highLevelInterface;

        /// <summary>
        /// Cleared at the start of each Connect and set by RfidOnOnStateChanged when the radio
        /// reports STOP_SUCCESS. Connect polls it to decide that the reader is ready.
        /// </summary>
        private bool rfidInitialised;

        public event Action<DateTime, RfidEnabledParameters>? OnRfidEnabledChanged;

        /// <summary>
        /// True from a started inventory until RfidStopReading. Besides reporting state, it makes
        /// NotificationOnOnVoltageEvent use VoltageTable1 instead of VoltageTable2.
        /// </summary>
        public bool RfidEnabled { get; private set; }

        public event Action<AntennaConnectionStatus>? OnAntennaConnectionStatusChange;

        public event Action<List<ReadPointObservation>>? OnObservations;

        public event Action<DateTime, string?, RfidAccessResultParameters>? OnRfidAccessResult
        {
            add { } // NOOP
            remove
            {
            }
        }

        public event Action<DateTime, RfidStartReadingResultParameters>? OnCannotStartReadingBecauseCharging;

        public event Action<HandheldTriggerParameters>? OnHandheldTrigger;

        public event Action<BarcodeActionParameters>? OnBarcodeRead;

        /// <summary>
        /// Voltages in descending order, paired by index with CapacityTable1 and used while
        /// RfidEnabled is true. Voltage2Percent interpolates between neighbouring entries.
        /// </summary>
        private static readonly double[] VoltageTable1 =
        [
            4.106,
            4.017,
            3.980,
            3.937,
            3.895,
            3.853,
            3.816,
            3.779,
            3.742,
            3.711,
            3.679,
            3.658,
            3.637,
            3.626,
            3.610,
            3.584,
            3.547,
            3.515,
            3.484,
            3.457,
            3.431,
            3.399,
            3.362,
            3.320,
            3.251,
            3.135,
        ];

        /// <summary>
        /// Percent values that match VoltageTable1 entry for entry, so the two arrays must stay the
        /// same length.
        /// </summary>
        private static readonly double[] CapacityTable1 =
        [
            100.0,
            96.0,
            92.0,
            88.0,
            84.0,
            80.0,
            76.0,
            72.0,
            67.0,
            63.0,
            59.0,
            55.0,
            51.0,
            47.0,
            43.0,
            39.0,
            35.0,
            31.0,
            27.0,
            23.0,
            19.0,
            15.0,
            11.0,
            7.0,
            2.0,
            0.0,
        ];

        /// <summary>
        /// Holds one slope per adjacent pair of table entries, so it is one element shorter than
        /// the tables. The static constructor fills it.
        /// </summary>
        private static readonly double[] VoltageSlope1 = new double[VoltageTable1.Length - 1];

        /// <summary>
        /// Second descending voltage table, paired by index with CapacityTable2 and used whenever
        /// RfidEnabled is false.
        /// </summary>
        private static readonly double[] VoltageTable2 =
        [
            4.212,
            4.175,
            4.154,
            4.133,
            4.112,
            4.085,
            4.069,
            4.054,
            4.032,
            4.011,
            3.990,
            3.969,
            3.953,
            3.937,
            3.922,
            3.901,
            3.885,
            3.869,
            3.853,
            3.837,
            3.821,
            3.806,
            3.790,
            3.774,
            3.769,
            3.763,
            3.758,
            3.753,
            3.747,
            3.742,
            3.732,
            3.721,
            3.705,
            3.684,
            3.668,
            3.652,
            3.642,
            3.626,
            3.615,
            3.605,
            3.594,
            3.584,
            3.568,
            3.557,
            3.542,
            3.531,
            3.510,
            3.494,
            3.473,
            3.457,
            3.436,
            3.410,
            3.362,
            3.235,
            2.987,
            2.982,
        ];

        private static readonly double[] CapacityTable2 =
        [
            100.0,
            98.0,
            96.0,
            95.0,
            93.0,
            91.0,
            89.0,
            87.0,
            85.0,
            84.0,
            82.0,
            80.0,
            78.0,
            76.0,
            75.0,
            73.0,
            71.0,
            69.0,
            67.0,
            65.0,
            64.0,
            62.0,
            60.0,
            58.0,
            56.0,
            55.0,
            53.0,
            51.0,
            49.0,
            47.0,
            45.0,
            44.0,
            42.0,
            40.0,
            38.0,
            36.0,
            35.0,
            33.0,
            31.0,
            29.0,
            27.0,
            25.0,
            24.0,
            22.0,
            20.0,
            18.0,
            16.0,
            15.0,
            13.0,
            11.0,
            9.0,
            7.0,
            5.0,
            4.0,
            2.0,
            0.0,
        ];

        private static readonly double[] VoltageSlope2 = new double[VoltageTable2.Length - 1];

        /// <summary>
        /// The last trigger state that was passed on. It is null until the first button event, so
        /// the first press or release is always forwarded.
        /// </summary>
        private bool? lastKeyEvent = null;

        /// <summary>
        /// Precomputes the capacity change per volt for each table segment. For example,
        /// VoltageSlope1[0] = (100 - 96) / (4.106 - 4.017) ≈ 44.9. Neighbouring voltages must
        /// differ, or that segment divides by zero.
        /// </summary>
        static CslCs108PeripheralService()
        {
            for (var i = 0; i < VoltageSlope1.Length; i++)
                VoltageSlope1[i] = (CapacityTable1[i] - CapacityTable1[i + 1]) / (VoltageTable1[i] - VoltageTable1[i + 1]);

            for (var i = 0; i < VoltageSlope2.Length; i++)
                VoltageSlope2[i] = (CapacityTable2[i] - CapacityTable2[i + 1]) / (VoltageTable2[i] - VoltageTable2[i + 1]);
        }

        public CslCs108PeripheralService(ITransport transport) : base(transport)
        {
            highLevelInterface = new HighLevelInterface();

            // Handle reader events
            highLevelInterface.OnReaderStateChanged += HighLevelInterfaceOnOnReaderStateChanged;

            // Handle notifications
            {
                // Each library sub-object has its handlers cleared before this service attaches
                // its own.
                highLevelInterface.notification.ClearEventHandler();
                highLevelInterface.notification.OnKeyEvent += NotificationOnOnKeyEvent;
                highLevelInterface.notification.OnVoltageEvent += NotificationOnOnVoltageEvent;
            }

            // Handle barcodes
            {
                highLevelInterface.barcode.ClearEventHandler();
                highLevelInterface.barcode.OnCapturedNotify += BarcodeOnOnCapturedNotify;
            }

            // Handle Rfid
            {
                highLevelInterface.rfid.ClearEventHandler();
                highLevelInterface.rfid.OnAccessCompleted += RfidOnOnAccessCompleted;
                highLevelInterface.rfid.OnStateChanged += RfidOnOnStateChanged;
                highLevelInterface.rfid.OnAsyncCallback += RfidOnOnAsyncCallback;
            }

            // BatteryCharging starts false and is not assigned anywhere else in this class.
            // BatteryLevel stays null until the first voltage notification arrives.
            RfidCapabilities = new RfidCapabilities();
            BatteryCharging = false;
        }

        public RfidCapabilities RfidCapabilities { get; private set; }

        /// <summary>
        /// Piecewise-linear lookup: a voltage above the first entry gives 100, and one at or below
        /// the last gives 0. Otherwise the loop walks up from the low end and stops at the first
        /// entry i that the voltage does not exceed, which places it between entries i+1 and i.
        /// Example with table 1 and 3.80 V: i=6 (3.816) matches but is 0.016 away, so there is no
        /// snap. The result is (3.80 - 3.779) * (4 / 0.037) + 72 ≈ 74.3.
        /// </summary>
        private static double Voltage2Percent(double[] voltageTable, double[] capacityTable, double[] voltageSlope, double voltage)
        {
            if (voltage > voltageTable[0])
            {
                return 100.0;
            }

            if (voltage <= voltageTable[^1])
            {
                return 0.0;
            }

            for (var i = voltageTable.Length - 2; i >= 0; i--)
            {
                if (!(voltage > voltageTable[i]))
                {
                    // Within 10 mV of the upper entry, that entry's capacity is returned directly
                    // instead of interpolating. A voltage exactly equal to the first entry ends up
                    // here and gives 100.
                    if (Math.Abs(voltage - voltageTable[i]) < 0.01)
                    {
                        return capacityTable[i];
                    }

                    return (voltage - voltageTable[i + 1]) * voltageSlope[i] + capacityTable[i + 1];
                }
            }

            return 0.0;
        }

        private void NotificationOnOnKeyEvent(object? sender, HotKeyEventArgs e)
        {
            Log.Information("NotificationOnOnKeyEvent: {@Info}", e);

            // Only the trigger button is handled; other key codes are just logged.
            if (e.KeyCode == Key.BUTTON)
            {
                // Ignore duplicate events
                if (lastKeyEvent.HasValue && e.KeyDown == lastKeyEvent.Value)
                    return;

                OnHandheldTrigger?.Invoke(new HandheldTriggerParameters
                {
                    Pressed = e.KeyDown,
                });

                // Recorded after the event is raised. If a handler throws, the previous state is
                // kept and the same state would be forwarded again.
                lastKeyEvent = e.KeyDown;
            }
        }

        public int? BatteryLevel { get; private set; }

        public bool? BatteryCharging { get; private set; }

        public event Action? OnBatteryStatusChanged;
        
        private void NotificationOnOnVoltageEvent(object? sender, VoltageEventArgs e)
        {
            Log.Information("NotificationOnOnVoltageEvent: {@Info}", e);

            // Divided by 1000 to match the units of the tables, so 3800 becomes 3.8.
            var voltage = e.Voltage / 1000.0;

            // The table is chosen by whether inventory is running at the moment the notification
            // arrives.
            var percent = RfidEnabled
                ? Voltage2Percent(VoltageTable1, CapacityTable1, VoltageSlope1, voltage)
                : Voltage2Percent(VoltageTable2, CapacityTable2, VoltageSlope2, voltage);

            // The cast truncates, so 74.3 becomes 74.
            BatteryLevel = (int)percent;

            OnBatteryStatusChanged?.Invoke();
        }

        public event Action? OnNoBarcodeRead;

        private void BarcodeOnOnCapturedNotify(object? sender, BarcodeEventArgs e)
        {
            // The scanner is stopped on every captured notification, so each BarcodeRead call
            // yields at most one decode or error. Other message types only stop it.
            highLevelInterface.barcode.Stop();

            if (e.MessageType == CSLibrary.Barcode.Constants.MessageType.DECODE_MESSAGE)
            {
                var decodeMessage = (DecodeMessage)e.Message;

                var value = decodeMessage.pchMessage;

                OnBarcodeRead?.Invoke(new BarcodeActionParameters
                {
                    Value = value,
                });
            }
            else if (e.MessageType == CSLibrary.Barcode.Constants.MessageType.ERROR_MESSAGE)
            {
                Log.Warning("Error received from barcode reader: {@Error}", e.Message);

                // Tells listeners that the scan ended without a value.
                OnNoBarcodeRead?.Invoke();
            }
        }

        private void RfidOnOnAsyncCallback(object? sender, OnAsyncCallbackEventArgs e)
        {
            // Each ranging callback becomes a one-element observation list; other callback types
            // are only logged.
            if (e.type == CSLibrary.Constants.CallbackType.TAG_RANGING)
            {
                var epc = e.info.epc.ToString();

                // Calculate dBm
                var rssi = e.info.rssi - 106.98;

                // The PC word's text form is parsed as hex, so "3000" gives 0x3000. "0" is the
                // fallback when ToString returns null, and text that is not hex or exceeds 16 bits
                // makes Parse throw.
                var pc = ushort.Parse(e.info.pc.ToString() ?? "0", NumberStyles.HexNumber);

                var phase = e.info.phase;

                var timestamp = e.info.receiveTime;

                OnObservations?.Invoke(new List<ReadPointObservation>()
                {
                    new()
                    {
                        Epc = new Epc(epc, new PcWord(pc)),
                        Timestamp = timestamp,
                        Rssi = (decimal)rssi,
                        Phase = phase,
                    },
                });
            }
            else
            {
                Log.Information("RfidOnOnAsyncCallback: {Type} {@Info}", e.type, e.info);
            }
        }

        private void RfidOnOnStateChanged(object? sender, OnStateChangedEventArgs e)
        {
            Log.Information("RfidOnOnStateChanged: {State}", e.state);

            // Only this state marks RFID as ready, and later states do not clear the flag here.
            if (e.state == CSLibrary.Constants.RFState.STOP_SUCCESS)
            {
                rfidInitialised = true;
            }
        }

        private void RfidOnOnAccessCompleted(object? sender, OnAccessCompletedEventArgs e)
        {
            Log.Information("RfidOnOnAccessCompleted");
        }

        private void HighLevelInterfaceOnOnReaderStateChanged(object? sender, OnReaderStateChangedEventArgs e)
        {
            Log.Information("Reader state changed: {State}", e.type);
        }

        /// <summary>
        /// Succeeds only when the base connect, the BLE connection, the library connect and the
        /// ready flag all succeed within the time limit below. Failures inside the try block return
        /// false rather than throwing.
        /// </summary>
        protected override async Task<bool> Connect(CancellationToken cancellationToken)
        {
            // Connect
            var success = await base.Connect(cancellationToken);
            if (!success)
            {
                return false;
            }

            // Reset before connecting so that a ready state left over from an earlier session
            // cannot satisfy the wait below.
            rfidInitialised = false;

            cancellationToken.ThrowIfCancellationRequested();

            var adapter = CrossBluetoothLE.Current.Adapter;

            // The transport must carry these parameters. The cast sits outside the try block, so
            // any other type throws to the caller.
            var cslTransportParameters = (AndroidBluetoothLowEnergyCslTransportParameters)Transport.TransportParameters;

            // Grab discovered device which we should already have discovered (so it's in the cache) so we can connect to it
            var discoveredDevice = adapter.DiscoveredDevices.FirstOrDefault(d => d.Id.Equals(cslTransportParameters.Id));
            // Without a cached discovery result, no connection is attempted and false is returned.
            if (discoveredDevice != null)
            {
                // A single 10-second budget covers both the BLE connect and the wait for the ready
                // flag. It is separate from the caller's token, which is not checked again after
                // this point.
                var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));

                try
                {
                    await adapter.ConnectToDeviceAsync(discoveredDevice, new ConnectParameters(false, true), cts.Token);

                    // Get our connected device
                    var connectedDevice = adapter.ConnectedDevices.FirstOrDefault(d => d.Id.Equals(cslTransportParameters.Id));
                    if (connectedDevice != null)
                    {
                        var connected = await highLevelInterface.ConnectAsync(adapter, connectedDevice);
                        if (connected)
                        {
                            // Stop barcode reading just in case the HandheldService was cancelled while barcode reading was active
                            highLevelInterface.barcode.Stop();

                            // Polls every 500 ms. If the budget expires during Task.Delay, the
                            // OperationCanceledException handler disconnects; if it expires
                            // between checks, the loop ends and false is returned.
                            while (!cts.IsCancellationRequested)
                            {
                                if (rfidInitialised)
                                {
                                    return true;
                                }

                                await Task.Delay(500, cts.Token);
                            }
                        }

                        return false;
                    }

                    Log.Information("Connected device is null");
                    return false;
                }
                catch (OperationCanceledException)
                {
                    // The library connection is torn down before a timeout is reported as failure.
                    await highLevelInterface.DisconnectAsync();

                    Log.Information("Connecting to Csl108 timed-out");
                    return false;
                }
                catch (Exception e)
                {
                    await highLevelInterface.DisconnectAsync();

                    Log.Error(e, "Error in connecting to Csl108");
                    return false;
                }
            }

            Log.Information("Discovered device is null");
            return false;
        }

        /// <summary>
        /// Closes the library connection before the base transport disconnects.
        /// </summary>
        protected override async Task Disconnect(CancellationToken cancellationToken)
        {
            Log.Information("CSL reader disconnected");

            await highLevelInterface.DisconnectAsync();

            await base.Disconnect(cancellationToken);
        }

        /// <summary>
        /// Starts one scan. The result arrives asynchronously through BarcodeOnOnCapturedNotify,
        /// which stops the scanner again.
        /// </summary>
        public Task BarcodeRead()
        {
            highLevelInterface.barcode.Start();

            return Task.CompletedTask;
        }

        public Task RfidStartReading()
        {
            const int powerUnitsPerDbm = 10;
            var rfid = highLevelInterface.rfid;

            // Inventory is configured and started only when the reader is idle. Otherwise nothing
            // changes, RfidEnabled keeps its value and no event is raised.
            if (highLevelInterface.Status == HighLevelInterface.READERSTATE.IDLE)
            {
                Log.Information("Rfid state is: {RfidState}", highLevelInterface.rfid.State);

                rfid.CancelAllSelectCriteria();
                rfid.Options.TagRanging.flags = CSLibrary.Constants.SelectFlags.ZERO;
                rfid.SetInventoryDuration(1000, 0);
                rfid.SetTagDelayTime(0);
                // The setting is multiplied by 10 for the library's power units. For example, 30
                // becomes 300. The default fallback is scaled the same way.
                rfid.SetPowerLevel((int)((Settings?.Rfid?.OutputPower ?? SettingsRoot.GetDefault().Rfid.OutputPower) * powerUnitsPerDbm), 0);

                // The defaults are session S1, target A and no toggle, and Settings override them
                // only where present. For example, Session2 with Target.B gives S2 and B.
                var target = CSLibrary.Constants.Selected.ALL;
                var session = CSLibrary.Constants.Session.S1;
                var sessionTarget = CSLibrary.Constants.SessionTarget.A;
                // A toggle of 1 makes Dynamic Q alternate between targets A and B, which is how
                // Target.Ab is done.
                uint toggle = 0;
                if (Settings?.Rfid?.Target != null)
                {
                    switch (Settings?.Rfid?.Target)
                    {
                        case Target.B:
                            sessionTarget = CSLibrary.Constants.SessionTarget.B;
                            break;
                        case Target.Ab:
                            toggle = 1;
                            break;
                        case null:
                        case Target.A:
                            break;
                    }
                }

                if (Settings?.Rfid?.Session != null)
                {
                    switch (Settings?.Rfid?.Session)
                    {
                        case Session.Session0:
                            session = CSLibrary.Constants.Session.S0;
                            break;
                        case Session.Session2:
                            session = CSLibrary.Constants.Session.S2;
                            break;
                        case Session.Session3:
                            session = CSLibrary.Constants.Session.S3;
                            break;
                        case Session.Session1:
                        case null:
                            break;
                    }
                }

                // Called after both switches so the chosen session and target are applied; the
                // dynamic Q call next receives the toggle computed above.
                rfid.SetTagGroup(target, session, sessionTarget);
                rfid.SetDynamicQParms(4, 2, 15, 1, 1, toggle);
                rfid.SetOperationMode(CSLibrary.Constants.RadioOperationMode.CONTINUOUS);
                rfid.SetTagGroup(CSLibrary.Constants.Selected.ALL);
                rfid.SetCurrentSingulationAlgorithm(CSLibrary.Constants.SingulationAlgorithm.DYNAMICQ);
                rfid.SetCurrentLinkProfile(1);
                rfid.Options.TagRanging.multibanks = 0;
                rfid.Options.TagRanging.compactmode = false;
                rfid.Options.TagRanging.focus = false;

                // Captured before StartOperation, so the enabled event carries the time the start
                // was requested.
                var now = DateTime.UtcNow;

                highLevelInterface.rfid.StartOperation(CSLibrary.Constants.Operation.TAG_RANGING);

                // From here on the battery handler uses the first voltage table.
                RfidEnabled = true;

                OnRfidEnabledChanged?.Invoke(now, new RfidEnabledParameters
                {
                    Enabled = true,
                });

                Log.Information("Operation started");
            }
            else
            {
                Log.Information("Handheld state is not idle");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops unconditionally and always reports disabled, even when no inventory was running.
        /// </summary>
        public Task RfidStopReading()
        {
            Log.Information("Stopping operation...");

            highLevelInterface.rfid.StopOperation();

            RfidEnabled = false;

            OnRfidEnabledChanged?.Invoke(DateTime.UtcNow, new RfidEnabledParameters
            {
                Enabled = false,
            });

            Log.Information("Operation stopped...");

            return Task.CompletedTask;
        }

        public Task RfidAccess(string triggerId, HarmonyCommon.Models.ReadPoints.Triggers.RfidAccessParameters rfidAccessParameters)
        {
            Log.Information("RfidAccess not implemented");

            return Task.CompletedTask;
        }

        public Task BatteryCheck()
        {
            // NOOP - sends voltage notifications automatically
            return Task.CompletedTask;
        }
    }
}
