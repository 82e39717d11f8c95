/*
 * Peripheral that plays a sound described by SoundParameters.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;

namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

public interface IPeripheralSoundInterface : IPeripheralInterface
{
    public Task SoundPlay(SoundParameters soundParameters);
}
