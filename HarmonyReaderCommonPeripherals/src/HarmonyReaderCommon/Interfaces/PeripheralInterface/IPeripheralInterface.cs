/*
 * Members every peripheral shares: a connection state with its change event, a Run method bound to
 * a cancellation token, Disconnect, and two methods that each take a new SettingsRoot.
 */
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Enums;

namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

/// <summary>
/// Implemented through GenericPeripheralService's public members by every peripheral.
/// </summary>
public interface IPeripheralInterface
{
    public ConnectionStateEnum ConnectionState { get; }
    public event Action<ConnectionStateEnum> OnConnectionStateChange;
    public Task Run(CancellationToken cancellationToken);
    public Task Disconnect();
    public Task SetNewSettings(SettingsRoot settings);
    public Task ApplyAndSetSettings(SettingsRoot settings);
}
