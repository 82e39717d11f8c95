/*
 * Groups the settings that control how raw RFID observations become actions. These cover the
 * processing interval, leave and stay timing, which action kinds are enabled, RSSI and read-count
 * thresholds and per-antenna reporting. Nested objects add the TunnelML container filter and the
 * new-EPC sound, and separate flags cover speed and distance calculation and server-side
 * processing. Every value setting is nullable, and the DefaultValue attributes are metadata only
 * and assign nothing, so a new instance has every property null. SettingsRoot.GetDefault sets
 * TimeToLeave, TimeForStay and ActionProcessingInterval explicitly to the same numbers as these
 * attributes.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.SettingAttributes;

namespace HarmonyCommon.Models.Settings;

public class SettingsObservationFilter : SettingsBase
{
    /// <summary>
    /// Range(0, Int32.MaxValue) only takes effect when a DataAnnotations validator runs; the
    /// attribute does not stop an assignment, so the setter itself accepts any double.
    /// </summary>
    [DisplayName("Action processing interval")]
    [Description("Interval of when actions are processed")]
    [UnitOfMeasure("seconds")]
    [Range(0, Int32.MaxValue)]
    [DefaultValue(0.5)]
    public double? ActionProcessingInterval { get; set; }

    /// <summary>
    /// The value is in whole seconds: with the default of 3, a tag that has had no observations for
    /// 3 seconds counts as having left.
    /// </summary>
    [DisplayName("Time to 'leave' action")]
    [Description("A tag should go without observations for the defined time before it is generates a 'leave' action")]
    [UnitOfMeasure("seconds")]
    [Range(0, Int32.MaxValue)]
    [DefaultValue(3)]
    public int? TimeToLeave { get; set; }

    [DisplayName("Action 'stay' enabled")]
    [Description("Whether the 'stay' action is enabled or not")]
    [DefaultValue(false)]
    public bool? ActionStayEnabled { get; set; }

    [DisplayName("Interval 'stay' actions")]
    [Description("Set the interval in between 'stay' actions for tags")]
    [UnitOfMeasure("seconds")]
    [Range(0, Int32.MaxValue)]
    [DefaultValue(10)]
    public int? TimeForStay { get; set; }
    
    [DisplayName("Action 'current' enabled")]
    [Description("Whether the 'current' action is enabled or not")]
    [DefaultValue(false)]
    public bool? ActionCurrentEnabled { get; set; }

    /// <summary>
    /// Unlike the neighbouring numeric thresholds, this has no Range attribute, so validation
    /// places no bound on it.
    /// </summary>
    [DisplayName("Minimum RSSI value")]
    [Description("A tag is only evaluated for the filter when the RSSI value is above this threshold")]
    [UnitOfMeasure("dBm")]
    [DefaultValue(-100)]
    public decimal? MinimumRssiValue { get; set; }

    [DisplayName("Minimum observation count")]
    [Description("A tag is only evaluated for the filter when is was been read for a certain amount of times")]
    [UnitOfMeasure("Times")]
    [Range(0, 65536)]
    [DefaultValue(1)]
    public int? MinimumObservationCount { get; set; }

    /// <summary>
    /// When enabled, the description says antenna-level arrive, leave, stay and current actions are
    /// reported in addition to the usual ones, and an antennaChange action is added.
    /// </summary>
    [DisplayName("Per antenna actions")]
    [Description("Report arrive, leave, stay, current actions also per antenna, and add antennaChange action")]
    [DefaultValue(false)]
    public bool? PerAntennaActions { get; set; }

    /// <summary>
    /// This is the only property here with a Display order, and the nested TunnelML settings stay
    /// null unless assigned.
    /// </summary>
    [DisplayName("TunnelML settings")]
    [Description("Filter RFID observations and group them into containers using a machine learning algorithm")]
    [Display(Order = 8)]
    public SettingsContainerObservationFilter ContainerObservationFilter { get; set; }
    
    [DisplayName("Play sound on new EPCs")]
    [Description("Play a sound whenever a new EPC enters the field")]
    public SettingsPlaySoundOnNewEpcs PlaySoundOnNewEpcs { get; set; }
    
    /// <summary>
    /// This has no DefaultValue attribute, so null carries no declared default.
    /// </summary>
    [DisplayName("Enable distance and speed calculations")]
    [Description("Whether or not distances and speeds should be calculated")]
    public bool? EnableCalculateSpeedAndDistance { get; set; }
    
    /// <summary>
    /// Per its description, this setting replaces ReadPointAction generation with raw observation
    /// streaming to the server, so it changes what the other action settings in this class affect.
    /// </summary>
    [DisplayName("Enable server-side observation processing")]
    [Description("This disabled the generation of ReadPointActions, and makes the reader stream observations directly to the server")]
    public bool? EnableServerSideObservationProcessing { get; set; }
}
