/*
 * Holds the MAC address and service UUID for a classic Bluetooth connection and names
 * AndroidBluetoothTransport as the transport built from them.
 */
using HarmonyReaderCommon.Interfaces;

namespace HarmonyApp.Platforms.Android.Transport;

public class AndroidBluetoothTransportParameters : ITransportParameters
{
    public Type TransportType => typeof(AndroidBluetoothTransport);
    public string MacAddress { get; set; }
    public string Uuid { get; set; }
    /// <summary>
    /// The identifier ignores Uuid, so two parameter sets with the same MAC and different UUIDs
    /// yield the same value.
    /// </summary>
    public int DeviceIdentifier => HashCode.Combine(GetType().GetHashCode(), MacAddress.GetHashCode());

    public override string ToString()
    {
        return $"AndroidBluetoothTransport (MacAddress {MacAddress} with UUID {Uuid})";
    }
}
