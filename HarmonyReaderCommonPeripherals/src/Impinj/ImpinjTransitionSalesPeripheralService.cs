/*
 * Forces sales-transition RFID values into the caller's settings object in place, then passes that
 * same object to the base ApplySettings, so the general Impinj setup runs with these overrides.
 */
using System.Threading.Tasks;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Interfaces;

namespace HarmonyReaderCommon.Peripherals.Impinj;

/// <summary>
/// Sales transition setup: tag session S3, target Ab, antenna 1 only, then the general Impinj
/// setup.
/// </summary>
public class ImpinjTransitionSalesPeripheralService(ITransport transport) : ImpinjPeripheralService(transport)
{
    public override Task ApplySettings(SettingsRoot harmonySettings)
    {
        harmonySettings.Rfid ??= new SettingsRfid();
        harmonySettings.Rfid.Session = Session.Session3;
        harmonySettings.Rfid.Target = Target.Ab;

        // An empty list replaces any frequencies the caller chose.
        harmonySettings.Rfid.RegulationAndFrequencies.ActiveFrequencies = [];

        // Replacing the whole list drops every other configured antenna.
        harmonySettings.Rfid.Antennae =
        [
            new SettingsRfidAntenna
            {
                Enabled = true,
                AntennaId = 1
            }
        ];

        // Replaces all custom entries, so the caller's other keys are lost.
        harmonySettings.Custom =
        [
            new SettingsCustom
            {
                Key = "SelectSession2ToB",
                Value = "null"
            }
        ];
        
        return base.ApplySettings(harmonySettings);
    }
}
