/*
 * Identifies one USB device by its Android device id and names AndroidUsbTransport as the
 * transport to build.
 */
using HarmonyReaderCommon.Interfaces;

namespace HarmonyApp.Platforms.Android.Transport;

public class AndroidUsbTransportParameters : ITransportParameters
{
    public Type TransportType => typeof(AndroidUsbTransport);

    public int DeviceId { get; set; }


    /// <summary>
    /// HashCode.Combine is seeded per process, so equal DeviceIds give equal values within one run
    /// but not across runs.
    /// </summary>
    public int DeviceIdentifier => HashCode.Combine(this.GetType().GetHashCode(), DeviceId.GetHashCode());


    public override string ToString()
    {
        return $"AndroidUsbTransport (DeviceId {DeviceId})";
    }
}
