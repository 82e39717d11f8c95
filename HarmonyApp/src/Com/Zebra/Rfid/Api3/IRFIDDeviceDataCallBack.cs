/*
 * Binder callback for string data and status changes (an int status type plus reader name).
 */
using Android.OS;
using Android.Runtime;
using Java.Interop;

namespace Com.Zebra.Rfid.Api3;

public interface IRFIDDeviceDataCallBack : IInterface, IJavaObject, IDisposable, IJavaPeerable
{
    void OnData(string data);

    void OnStatusChanged(int statusType, string readerName);
}
