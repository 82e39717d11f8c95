/*
 * Peripheral that reports its firmware version as a string through an event.
 */
namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

public interface IPeripheralFirmwareVersionInterface : IPeripheralInterface
{
    public event Action<string> OnFirmwareVersionChanged;
}
