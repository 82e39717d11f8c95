/*
 * Root of the settings tree, with one section per subsystem: RFID, observation filter, barcode,
 * GPIO, printer, peripherals, automation, logging and custom entries. GetDefault builds a minimal
 * starting configuration and leaves every other section null. The obsolete Reader property reads
 * through to Rfid, and Json.NET skips it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using HarmonyCommon.Models.SettingAttributes;
using Newtonsoft.Json;

namespace HarmonyCommon.Models.Settings;

public class SettingsRoot : SettingsBase
{   
    [DisplayName("RFID")]
    [Description("Configure the RFID settings")]
    public SettingsRfid Rfid { get; set; }

    [DisplayName("Observation filter")]
    [Description("Filter raw RFID observations from the reader")]
    public SettingsObservationFilter ObservationFilter { get; set; }
    
    [DisplayName("Barcode")]
    [Description("Configuration of a barcode reader")]
    public SettingsBarcode Barcode { get; set; }
    
    [DisplayName("GPIO behaviour")]
    [Description("Interface with external sensors and actuators using GPIO")]
    public SettingsGpioBehaviour GpioBehaviour { get; set; }

    [DisplayName("Printer")]
    [Description("Configure the printer")]
    public SettingsPrinter Printer { get; set; }
    
    [DisplayName("Peripherals")]
    [Description("Attach peripherals")]
    public List<SettingsPeripheral> Peripherals { get; set; }
    
    [DisplayName("Automation")]
    [Description("Control automation like tunnels and other conveyer systems")]
    public SettingsAutomation Automation { get; set; }
    
    [DisplayName("Logging")]
    [Description("Configure logging of the device")]
    public SettingsLogging Logging { get; set; }
    
    [DisplayName("Custom")]
    [Description("Custom settings to be used in Hooks and Applications")]
    [RenderAsTable]
    public List<SettingsCustom> Custom { get; set; }

    /// <summary>
    /// Only the RFID and observation filter sections are filled in. The output power of 20 and the
    /// filter values equal their DefaultValue attributes and have to be set here, because those
    /// attributes assign nothing.
    /// </summary>
    public static SettingsRoot GetDefault()
    {
        int power = 20;
        
        return new SettingsRoot()
        {
            Rfid = new SettingsRfid()
            {
                Mode = Mode.Continuous,
                OutputPower = power, 
                Session = Session.Session1,
                Target = Target.A,
            },
            ObservationFilter = new SettingsObservationFilter()
            {
                TimeToLeave = 3,
                TimeForStay = 10,
                ActionProcessingInterval = 0.5,
            }
        };
    }

    /// <summary>
    /// The JsonIgnore attribute stops Json.NET from writing or reading Reader, so serialized
    /// settings hold the RFID section only once, under Rfid.
    /// </summary>
    [Obsolete("Renamed to RFID")]
    [JsonIgnore]
    public SettingsRfid Reader
    {
        get => Rfid;
        // Assignments to Reader are discarded, so callers must set Rfid directly for a change to
        // take effect.
        set { }
    }
}
