/*
 * Peripheral with GPIO pins: GpioCapabilities describes them, input changes arrive as GpioState
 * lists, GpoChange sets outputs, and current inputs can be queried.
 */
using HarmonyCommon.Models.Readers;

namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

public interface IPeripheralGpioInterface : IPeripheralInterface
{
    public GpioCapabilities GpioCapabilities { get; }
    public event Action<List<GpioState>> OnGpiChange;
    public Task GpoChange(List<GpioState> gpo);
    public Task<List<GpioState>> GetCurrentGpiStateList();
}
