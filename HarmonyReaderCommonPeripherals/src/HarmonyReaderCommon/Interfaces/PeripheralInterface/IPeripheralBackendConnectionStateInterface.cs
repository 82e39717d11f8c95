/*
 * Peripheral that is told whether the backend connection is up.
 */
namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

public interface IPeripheralBackendConnectionStateInterface : IPeripheralInterface
{
    public Task SetBackendConnectionState(bool connected);
}
