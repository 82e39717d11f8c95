// Stand-in for Zebra's RFID manager service (com.zebra.rfid.rfidmanager) on a TC20 with an RFD2000 sled or on an
// MC3300R: it serves the device's built-in reader, passes command text to it and the reader's lines back to the data
// listeners, and tells them when the reader is attached (status 1) or detached (0). The host installs it as a bound
// service (TC20) or a hidden system service (MC33); the reader is any text-line device (open(output) → its input).
using Android.OS;

namespace Com.Zebra.Rfid.Api3;

public sealed class RfidManagerService(string readerName, Func<Action<string>, Action<string>> open) : Binder, IRFIDDeviceInterface
{
    private readonly List<IRFIDDeviceDataCallBack> listeners = new();
    private Action<string>? reader;

    public bool ReaderAttached { get; private set; } = true;

    /// <summary>The host's part: the sled is put on or taken off.</summary>
    public void AttachReader(bool attached)
    {
        ReaderAttached = attached;
        if (!attached)
        {
            reader = null;
        }

        foreach (var listener in Listeners())
        {
            listener.OnStatusChanged(attached ? 1 : 0, readerName);
        }
    }

    public string GetAvailableReader() => ReaderAttached ? readerName : string.Empty;

    public bool Connect(string aString)
    {
        if (!ReaderAttached)
        {
            return false;
        }

        reader = open(line => Listeners().ForEach(listener => listener.OnData(line)));
        return true;
    }

    public void Disconnect() => reader = null;

    public void Write(string writeData) => reader?.Invoke(writeData);

    public void AddDataListener(IRFIDDeviceDataCallBack dataCallBack)
    {
        lock (listeners)
        {
            listeners.Add(dataCallBack);
        }
    }

    public void Unbind()
    {
        lock (listeners)
        {
            listeners.Clear();
        }
    }

    public void LedBlink()
    {
    }

    public void SetLedBlinkEnable(bool enable)
    {
    }

    public void RegisterProcessDeath(IBinder clientDeathListener)
    {
    }

    public bool DoFirmwareUpdate(string uri, bool recovery) => false;

    public void LocalZetiCmndWrite(string commandString) => Write(commandString);

    public void LocalConfigureComport(int baudrate, bool flowcontrol)
    {
    }

    public void OnInit()
    {
    }

    public void SetRfidPowerEnable(int active)
    {
    }

    public int GetRfidPowerEnable() => 1;

    public bool SetServiceConfig(string name, string value) => false;

    public string GetServiceConfig(string name) => string.Empty;

    private List<IRFIDDeviceDataCallBack> Listeners()
    {
        lock (listeners)
        {
            return listeners.ToList();
        }
    }
}
