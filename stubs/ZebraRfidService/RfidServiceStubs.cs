// Stand-in for the AIDL glue of Zebra's RFID manager service (com.zebra.rfid.api3, the generated Stub classes of
// IRFIDDeviceInterface and IRFIDDeviceDataCallBack). The service runs in this process, so its binder is the interface.
using Android.OS;

namespace Com.Zebra.Rfid.Api3;

/// <summary>Base of a callback the service calls back on.</summary>
public abstract class IRFIDDeviceDataCallBackStub : Binder, IRFIDDeviceDataCallBack
{
    public abstract void OnData(string data);

    public abstract void OnStatusChanged(int statusType, string readerName);
}

public static class IRFIDDeviceInterfaceStub
{
    /// <summary>The service interface behind a binder the service handed out.</summary>
    public static IRFIDDeviceInterface? AsInterface(IBinder? binder) => binder as IRFIDDeviceInterface;
}
