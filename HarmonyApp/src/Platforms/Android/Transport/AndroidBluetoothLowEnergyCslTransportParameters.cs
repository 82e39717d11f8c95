/*
 * Describes a Bluetooth Low Energy reader by MAC address and Id, and names EmptyTransport as its
 * transport type.
 */
using HarmonyApp.Transport;
using HarmonyReaderCommon.Interfaces;

namespace HarmonyApp.Platforms.Android.Transport;

public class AndroidBluetoothLowEnergyCslTransportParameters : ITransportParameters
{
    public string MacAddress { get; set; }
    public Guid Id { get; set; }

    /// <summary>
    /// Combines the hashes of the type, MacAddress and Id. String hashes vary between process runs,
    /// so the value is only stable within one run. MacAddress must be set before this is read.
    /// </summary>
    public int DeviceIdentifier => HashCode.Combine(GetType().GetHashCode(), MacAddress.GetHashCode(), Id.GetHashCode());
    public Type TransportType => typeof(EmptyTransport);

    public override string ToString()
    {
        return $"AndroidBluetoothLowEnergyCslTransport (MacAddress {MacAddress} with Id {Id})";
    }
}
