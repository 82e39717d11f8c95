/*
 * Overwrites fields of the caller's settings object with the stock-transition profile, then hands
 * that mutated object to the base ApplySettings; the changes persist for the caller.
 */
using System.Threading.Tasks;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Interfaces;

namespace HarmonyReaderCommon.Peripherals.Impinj;

/// <summary>
/// Stock transition setup: tag session S2, target Ab, antenna 4 only, then the general Impinj
/// setup.
/// </summary>
public class ImpinjTransitionStockPeripheralService(ITransport transport) : ImpinjPeripheralService(transport)
{
    public override Task ApplySettings(SettingsRoot harmonySettings)
    {
        // Ensures an RFID section exists before its fields are set.
        harmonySettings.Rfid ??= new SettingsRfid();
        harmonySettings.Rfid.Session = Session.Session2;
        harmonySettings.Rfid.Target = Target.Ab;

        harmonySettings.Rfid.RegulationAndFrequencies.ActiveFrequencies = [];

        // Antenna 4 becomes the only entry; other antennas are discarded.
        harmonySettings.Rfid.Antennae =
        [
            new SettingsRfidAntenna
            {
                Enabled = true,
                AntennaId = 4
            }
        ];

        harmonySettings.Custom =
        [
            new SettingsCustom
            {
                Key = "SelectSession3ToB",
                Value = "null"
            }
        ];
        
        // Runs after the overrides so the base setup applies them.
        return base.ApplySettings(harmonySettings);
    }
}
