/*
 * Peripheral exposing a nullable battery level and charging flag, a check method and a change
 * event.
 */
namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

public interface IPeripheralBatteryInterface : IPeripheralInterface
{
    public int? BatteryLevel { get; }
    public bool? BatteryCharging { get; }
    public event Action OnBatteryStatusChanged;
    public Task BatteryCheck();
}
