/*
 * Binder interface for driving a reader service from managed code: reader discovery, connecting,
 * writing, LED and power control, firmware update and string service settings. Incoming data does
 * not come back from these calls but through the callback passed to AddDataListener.
 */
using Android.OS;
using Android.Runtime;
using Java.Interop;

namespace Com.Zebra.Rfid.Api3;

public interface IRFIDDeviceInterface : IInterface, IJavaObject, IDisposable, IJavaPeerable
{
    string GetAvailableReader();

    bool Connect(string aString);

    void Disconnect();

    void Write(string writeData);

    void AddDataListener(IRFIDDeviceDataCallBack dataCallBack);

    void Unbind();

    void LedBlink();

    void SetLedBlinkEnable(bool enable);

    void RegisterProcessDeath(IBinder clientDeathListener);

    bool DoFirmwareUpdate(string uri, bool recovery);

    void LocalZetiCmndWrite(string commandString);

    void LocalConfigureComport(int baudrate, bool flowcontrol);

    void OnInit();

    void SetRfidPowerEnable(int active);

    int GetRfidPowerEnable();

    bool SetServiceConfig(string name, string value);

    string GetServiceConfig(string name);
}
