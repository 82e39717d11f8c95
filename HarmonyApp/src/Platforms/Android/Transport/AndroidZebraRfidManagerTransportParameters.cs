/*
 * Carries what AndroidZebraRfidManagerTransport needs: the reader name, the address, and the
 * device interface and callback objects it will use.
 */
using Android.Content;
using Com.Zebra.Rfid.Api3;
using HarmonyReaderCommon.Interfaces;

namespace HarmonyApp.Platforms.Android.Transport;

public class AndroidZebraRfidManagerTransportParameters : ITransportParameters
{
    public Type TransportType => typeof(AndroidZebraRfidManagerTransport);
    
    public string ReaderName { get; set; }

    public string Address { get; set; }

    public IRFIDDeviceInterface RfidDeviceInterface { get; set; }
    public AndroidZebraRfidDeviceCallBack AndroidZebraRfidDeviceCallBack { get; set; }
    /// <summary>
    /// ReaderName and Address must both be non-null when this is read, because their GetHashCode is
    /// called. String hashes and HashCode.Combine are randomized per process, so the same name and
    /// address give equal values only within one run.
    /// </summary>
    public int DeviceIdentifier => HashCode.Combine(this.GetType().GetHashCode(), ReaderName.GetHashCode(), Address.GetHashCode());
    public override string ToString()
    {
        return $"AndroidZebraRfidManagerTransport (ReaderName {ReaderName}, Address {Address})";
    }
}
