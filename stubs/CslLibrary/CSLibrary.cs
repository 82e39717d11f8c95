// Stand-in for CSL's CSLibrary (CS108 over Bluetooth LE): HighLevelInterface connects through Plugin.BLE to a CS108 in
// range and turns its notifications (trigger key, battery voltage, ranged tags, barcode scans) into the library's
// events; rfid/barcode calls become the reader's operations. Only the members the CS108 driver calls.
using Android.Devices;
using CSLibrary.Barcode;
using CSLibrary.Events;
using CSLibrary.Notification;
using CSLibrary.Structures;
using Plugin.BLE.Abstractions.Contracts;
using RfidConstants = CSLibrary.Constants;

namespace CSLibrary
{
    public class HighLevelInterface
    {
        public enum READERSTATE
        {
            IDLE,
            BUSY,
            DISCONNECT
        }

        private IAdapter? adapter;
        private IDevice? device;
        private Cs108Reader? reader;

        public HighLevelInterface()
        {
            rfid = new RFIDReader(this);
            barcode = new ClassBarCode(this);
        }

        public readonly ClassNotification notification = new();
        public readonly ClassBarCode barcode;
        public readonly RFIDReader rfid;
        public READERSTATE Status { get; internal set; } = READERSTATE.DISCONNECT;
        public event EventHandler<OnReaderStateChangedEventArgs>? OnReaderStateChanged;
        internal Cs108Reader? Reader => reader;

        /// <summary>Opens the reader's GATT server; once connected the RFID module reports it is stopped (ready).</summary>
        public Task<bool> ConnectAsync(IAdapter bleAdapter, IDevice bleDevice)
        {
            var cs108 = (bleDevice as Plugin.BLE.Android.Device)?.BluetoothDevice.Gatt as Cs108Reader;
            if (cs108 == null || !cs108.Connect())
            {
                return Task.FromResult(false);
            }

            (adapter, device, reader) = (bleAdapter, bleDevice, cs108);
            cs108.KeyChanged += OnKey;
            cs108.VoltageReported += OnVoltage;
            cs108.TagRanged += rfid.OnTag;
            cs108.BarcodeScanned += barcode.OnScan;
            Status = READERSTATE.IDLE;
            OnReaderStateChanged?.Invoke(this, new OnReaderStateChangedEventArgs(RfidConstants.ReaderCallbackType.CONNECT_SUCESS));
            rfid.SetState(RfidConstants.RFState.STOP_SUCCESS);
            return Task.FromResult(true);
        }

        public async Task DisconnectAsync()
        {
            if (reader != null)
            {
                reader.KeyChanged -= OnKey;
                reader.VoltageReported -= OnVoltage;
                reader.TagRanged -= rfid.OnTag;
                reader.BarcodeScanned -= barcode.OnScan;
                reader.Disconnect();
                reader = null;
            }

            if (adapter != null && device != null)
            {
                await adapter.DisconnectDeviceAsync(device);
            }

            Status = READERSTATE.DISCONNECT;
        }

        private void OnKey(bool down) =>
            notification.RaiseKey(new HotKeyEventArgs { KeyCode = Key.BUTTON, KeyDown = down });

        private void OnVoltage(int millivolts) =>
            notification.RaiseVoltage(new VoltageEventArgs { Voltage = millivolts });
    }

    public class RFIDReader
    {
        private readonly HighLevelInterface owner;
        private uint power = 300;
        private RfidConstants.Session session = RfidConstants.Session.S1;
        private RfidConstants.SessionTarget target = RfidConstants.SessionTarget.A;
        private uint toggle;

        internal RFIDReader(HighLevelInterface owner)
        {
            this.owner = owner;
        }

        public RfidConstants.RFState State { get; private set; } = RfidConstants.RFState.IDLE;
        public RfidOptions Options { get; } = new();
        public event EventHandler<OnAccessCompletedEventArgs>? OnAccessCompleted;
        public event EventHandler<OnStateChangedEventArgs>? OnStateChanged;
        public event EventHandler<OnAsyncCallbackEventArgs>? OnAsyncCallback;

        public void ClearEventHandler()
        {
            OnAccessCompleted = null;
            OnStateChanged = null;
            OnAsyncCallback = null;
        }

        /// <summary>
        /// CancelAllSelectCriteria, SetInventoryDuration and SetTagDelayTime have empty bodies in
        /// this stub, so the driver's calls change nothing, whereas in CSLibrary they change the
        /// reader's RFID settings.
        /// </summary>
        public void CancelAllSelectCriteria() { }
        public void SetInventoryDuration(uint duration, uint port) { }
        public void SetTagDelayTime(uint delay) { }

        /// <summary>Power in 0.1 dBm.</summary>
        public void SetPowerLevel(int level, uint port) => power = (uint)level;

        /// <summary>
        /// Selected is ignored here; only session and target are kept, and they reach the reader as
        /// text when StartOperation starts an inventory.
        /// </summary>
        public void SetTagGroup(RfidConstants.Selected selected, RfidConstants.Session tagSession, RfidConstants.SessionTarget sessionTarget) =>
            (session, target) = (tagSession, sessionTarget);

        /// <summary>
        /// This overload does nothing in this stub, while in CSLibrary it sets which tags the
        /// inventory selects.
        /// </summary>
        public void SetTagGroup(RfidConstants.Selected selected) { }
        /// <summary>
        /// Only toggleTarget is kept (1 turns toggling on); the start, minimum and maximum Q, retry
        /// count and threshold, which CSLibrary's dynamic Q algorithm uses, are ignored.
        /// </summary>
        public void SetDynamicQParms(uint startQ, uint minQ, uint maxQ, uint retry, uint threshold, uint toggleTarget) => toggle = toggleTarget;
        /// <summary>
        /// This and the next two do nothing in this stub; in CSLibrary they set the radio's
        /// operation mode, singulation algorithm and link profile.
        /// </summary>
        public void SetOperationMode(RfidConstants.RadioOperationMode mode) { }
        public void SetCurrentSingulationAlgorithm(RfidConstants.SingulationAlgorithm algorithm) { }
        public void SetCurrentLinkProfile(uint profile) { }

        /// <summary>
        /// The operation is ignored: every call starts the same inventory with the kept power,
        /// session, target and toggle. With no reader connected nothing is sent, yet Status and
        /// State still turn busy.
        /// </summary>
        public void StartOperation(RfidConstants.Operation operation)
        {
            owner.Reader?.StartInventory((int)power, session.ToString(), target.ToString(), toggle == 1);
            owner.Status = HighLevelInterface.READERSTATE.BUSY;
            SetState(RfidConstants.RFState.BUSY);
        }

        public void StopOperation()
        {
            owner.Reader?.StopInventory();
            owner.Status = owner.Reader == null ? HighLevelInterface.READERSTATE.DISCONNECT : HighLevelInterface.READERSTATE.IDLE;
            SetState(RfidConstants.RFState.STOP_SUCCESS);
        }

        internal void SetState(RfidConstants.RFState state)
        {
            State = state;
            OnStateChanged?.Invoke(this, new OnStateChangedEventArgs { state = state });
        }

        /// <summary>The reader's RSSI in dBm goes out in the library's dBµV scale.</summary>
        internal void OnTag(string epc, ushort pc, int rssi) =>
            OnAsyncCallback?.Invoke(this, new OnAsyncCallbackEventArgs
            {
                type = RfidConstants.CallbackType.TAG_RANGING,
                info = new TagCallbackInfo
                {
                    epc = new S_EPC(epc),
                    pc = new S_PC(pc),
                    rssi = rssi + 106.98,
                    receiveTime = DateTime.UtcNow
                }
            });
    }

    public class RfidOptions
    {
        public TagRangingParms TagRanging { get; } = new();
    }
}

namespace CSLibrary.Constants
{
    public enum SelectFlags { ZERO, SELECT, DISABLE_ALL }
    public enum Selected { ALL, DEASSERTED, ASSERTED }
    public enum Session { S0, S1, S2, S3 }
    public enum SessionTarget { A, B }
    public enum RadioOperationMode { CONTINUOUS, NONCONTINUOUS }
    public enum SingulationAlgorithm { FIXEDQ, DYNAMICQ }
    public enum Operation { TAG_RANGING, TAG_SEARCHING }
    public enum CallbackType { TAG_RANGING, TAG_SEARCHING }
    public enum RFState { IDLE, BUSY, STOP_SUCCESS }
    public enum ReaderCallbackType { CONNECT_SUCESS, CONNECTION_LOST }
}

namespace CSLibrary.Structures
{
    public class S_EPC(string hex)
    {
        public override string ToString() => hex;
    }

    public class S_PC(ushort value)
    {
        public override string ToString() => value.ToString("X4");
    }

    public class TagCallbackInfo
    {
        public S_EPC epc = null!;
        public S_PC pc = null!;
        public double rssi;
        public ushort phase;
        public DateTime receiveTime;
    }

    public class TagRangingParms
    {
        public CSLibrary.Constants.SelectFlags flags;
        public int multibanks;
        public bool compactmode;
        public bool focus;
    }
}

namespace CSLibrary.Events
{
    public class OnAsyncCallbackEventArgs : EventArgs
    {
        public CSLibrary.Constants.CallbackType type;
        public TagCallbackInfo info = null!;
    }

    public class OnStateChangedEventArgs : EventArgs
    {
        public CSLibrary.Constants.RFState state;
    }

    public class OnAccessCompletedEventArgs : EventArgs
    {
    }

    public class OnReaderStateChangedEventArgs(CSLibrary.Constants.ReaderCallbackType type) : EventArgs
    {
        public CSLibrary.Constants.ReaderCallbackType type { get; } = type;
    }
}

namespace CSLibrary.Notification
{
    public enum Key
    {
        BUTTON
    }

    public class HotKeyEventArgs : EventArgs
    {
        public Key KeyCode { get; init; }
        public bool KeyDown { get; init; }
    }

    public class VoltageEventArgs : EventArgs
    {
        /// <summary>Battery voltage in mV.</summary>
        public int Voltage { get; init; }
    }

    public class ClassNotification
    {
        public event EventHandler<HotKeyEventArgs>? OnKeyEvent;
        public event EventHandler<VoltageEventArgs>? OnVoltageEvent;

        public void ClearEventHandler()
        {
            OnKeyEvent = null;
            OnVoltageEvent = null;
        }

        internal void RaiseKey(HotKeyEventArgs e) => OnKeyEvent?.Invoke(this, e);
        internal void RaiseVoltage(VoltageEventArgs e) => OnVoltageEvent?.Invoke(this, e);
    }
}

namespace CSLibrary.Barcode.Constants
{
    public enum MessageType
    {
        DECODE_MESSAGE,
        ERROR_MESSAGE
    }
}

namespace CSLibrary.Barcode.Structures
{
    public class DecodeMessage
    {
        public string pchMessage = string.Empty;
    }
}

namespace CSLibrary.Barcode
{
    using CSLibrary.Barcode.Structures;
    using MessageType = CSLibrary.Barcode.Constants.MessageType;

    public class BarcodeEventArgs(MessageType messageType, object message) : EventArgs
    {
        public MessageType MessageType { get; } = messageType;
        public object Message { get; } = message;
    }

    public class ClassBarCode
    {
        private readonly HighLevelInterface owner;

        internal ClassBarCode(HighLevelInterface owner)
        {
            this.owner = owner;
        }

        public event EventHandler<BarcodeEventArgs>? OnCapturedNotify;

        public void ClearEventHandler() => OnCapturedNotify = null;
        public void Start() => owner.Reader?.StartBarcode();
        public void Stop() => owner.Reader?.StopBarcode();

        internal void OnScan(string? code) => OnCapturedNotify?.Invoke(this, code == null
            ? new BarcodeEventArgs(MessageType.ERROR_MESSAGE, "No barcode decoded")
            : new BarcodeEventArgs(MessageType.DECODE_MESSAGE, new DecodeMessage { pchMessage = code }));
    }
}
