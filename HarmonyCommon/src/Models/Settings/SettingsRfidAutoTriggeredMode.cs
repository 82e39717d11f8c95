/*
 * Parameters for auto-triggered reading, in which the reader searches for nearby tags in on/off
 * cycles: a tag search timeout, a duty-cycle percentage, a cycle period, a search output power and
 * an RSSI detection threshold.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using HarmonyCommon.Models.SettingAttributes;

namespace HarmonyCommon.Models.Settings;

public class SettingsRfidAutoTriggeredMode : SettingsBase
{
    /// <summary>
    /// Unlike the other fields here, this is non-nullable, so an unset timeout reads as 0 ms rather
    /// than null.
    /// </summary>
    [DisplayName("Tag search timeout")]
    [Description("How long the reader should wait for new RFID labels when none are found")]
    [DefaultValue(1000)]
    [UnitOfMeasure("ms")]
    public int RfidTagTimeout { get; set; }

    /// <summary>
    /// Duty cycle and period combine within each cycle: with the defaults of 50% and 1000 ms, the
    /// reader searches for 500 ms and is off for 500 ms.
    /// </summary>
    [DisplayName("Reading duty cycle")]
    [Description("The percentage of time the reader should be actively searching for RFID tags")]
    [Range(1, 100)]
    [DefaultValue(50)]
    [UnitOfMeasure("%")]
    public int? RfidReadingDutyCycle { get; set; }
    
    [DisplayName("Reading cycle period")]
    [Description("How long a reading cycle (On/Off) is in milliseconds")]
    [Range(200, 60000)]
    [DefaultValue(1000)]
    [UnitOfMeasure("ms")]
    public int? RfidReadingCyclePeriod { get; set; } // * One cycle would be both on and off * 

    /// <summary>
    /// No Range is declared, so search power is bounded only where consumers check it, unlike
    /// OutputPower with its 0 to 36 dBm range.
    /// </summary>
    [DisplayName("Searching output power")]
    [Description("How much output power should be used when searching for RFID tags")]
    [DefaultValue(12)]
    [UnitOfMeasure("dBm")]
    public decimal? RfidReadingOutputPower { get; set; }

    /// <summary>
    /// Validation accepts -90 to 0 dBm, and a value closer to 0, such as -30, requires a stronger
    /// signal than the default of -45.
    /// </summary>
    [DisplayName("RSSI detection threshold")]
    [Description("The signal strength threshhold when searching for RFID tags")]
    [Range(-90, 0)]
    [DefaultValue(-45)]
    [UnitOfMeasure("dBm")]
    public int? RfidReadingDetectionThreshold { get; set; }
}
