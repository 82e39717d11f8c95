/*
 * Peripheral that rotates its antennas by a number of degrees in a given direction.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

public interface IPeripheralAntennaRotationInterface : IPeripheralInterface
{
    public Task RotateAntennas(int degrees, AntennaRotationDirection direction);
}
