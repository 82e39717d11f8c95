/*
 * Peripheral that can be told to reboot.
 */
namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

public interface IPeripheralRebootInterface : IPeripheralInterface
{
    public Task Reboot();
}
