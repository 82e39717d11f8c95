/*
 * Adapts Zebra RFID SDK callbacks to two delegate fields. Data strings go to OnDataReceived, and
 * status changes are logged and then passed to OnStatusChangedReceived. A callback is dropped when
 * its delegate is null.
 */
using Com.Zebra.Rfid.Api3;

namespace HarmonyApp.Platforms.Android.Transport;

public class AndroidZebraRfidDeviceCallBack : IRFIDDeviceDataCallBackStub
{
    private static readonly ILogger Log = Serilog.Log.ForContext<AndroidZebraRfidDeviceCallBack>();
    public Action<string> OnDataReceived;
    public Action<int, string> OnStatusChangedReceived;

    public override void OnData(string data)
    {
        OnDataReceived?.Invoke(data);
    }

    public override void OnStatusChanged(int statusType, string readerName)
    {
        Log.Information("Status changed: {StatusType} of {ReaderName}", statusType, readerName);
        OnStatusChangedReceived?.Invoke(statusType, readerName);
    }
}
