/*
 * Contract for tracking peripheral groups as they attach and detach. Start, Run, EnsurePermissions
 * and StartScanningForAvailablePeripheralGroups default to no-ops, so an implementation only has
 * to provide the two events and ListPeripheralGroups.
 */
using HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;

namespace HarmonyReaderCommon.Interfaces;

public interface IConnectionManager
{
    public event Action<PeripheralGroup> OnDetached;
    public event Action<PeripheralGroup> OnAttached;
    public List<PeripheralGroup> ListPeripheralGroups();

    public Task Start(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    public Task Run(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    public Task EnsurePermissions(Func<string, string, Task<bool>> requestPermission)
    {
        return Task.CompletedTask;
    }
    public void StartScanningForAvailablePeripheralGroups()
    {
        // do nothing
    }
}
