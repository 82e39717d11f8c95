/*
 * Carries a settings root to apply; it sets DoNotDiscardOnDuplicate and uses the default assumed
 * timeout of 12000.
 */
using HarmonyCommon.Models.Settings;

namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public class ApplySettingsOperation : PeripheralOperation
{
    public readonly SettingsRoot Settings;
    
    public ApplySettingsOperation(SettingsRoot settings) : base(
        PeripheralOperationType.ApplySettings, true, 12000)
    {
        Settings = settings;
    }
}
