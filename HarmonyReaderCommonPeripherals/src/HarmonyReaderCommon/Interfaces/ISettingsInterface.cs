/*
 * Holds the current settings root and an event carrying a SettingsRoot; the two override methods
 * each take RFID or barcode trigger parameters and return the resulting SettingsRoot to the
 * caller.
 */
using HarmonyCommon.Models.ReadPoints.Triggers;
using HarmonyCommon.Models.Settings;

namespace HarmonyReaderCommon.Interfaces;

public interface ISettingsInterface
{
    public SettingsRoot Settings { get; set; }
    public event Action<SettingsRoot> OnNewSettings;
    public SettingsRoot OverrideWithRfidTriggerParameters(RfidTriggerParameters rfidTriggerParameters);
    public SettingsRoot OverrideWithBarcodeTriggerParameters(BarcodeTriggerParameters barcodeTriggerParameters);
}
