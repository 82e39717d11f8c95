/*
 * Peripheral that updates its device firmware according to the given
 * UpdateDeviceFirmwareParameters.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

public interface IPeripheralUpdateDeviceFirmwareInterface : IPeripheralInterface
{
    public Task UpdateDeviceFirmware(UpdateDeviceFirmwareParameters updateDeviceFirmwareParameters);
}
