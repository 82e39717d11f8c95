/*
 * Top-level RFID reader configuration. It inherits output power and minimum sensitivity from
 * SettingsRfidBase, and adds reading mode, session and target, per-antenna entries, automatic
 * stop, pre-read tag filters, a population estimate and a radio mode. Further nested objects cover
 * memory inclusion, low duty cycle, regulation and frequencies, and auto-triggered reading. Each
 * antenna entry is also a SettingsRfidBase, so power and sensitivity can be given per port, and
 * the Antennae description says these override the general values. Nested objects stay null unless
 * assigned, and SettingsRoot.GetDefault fills only Mode, OutputPower, Session and Target.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using HarmonyCommon.Constants;
using HarmonyCommon.Enums;
using HarmonyCommon.Models.SettingAttributes;

namespace HarmonyCommon.Models.Settings;

public class SettingsRfid : SettingsRfidBase
{
    [DisplayName("Reading mode")]
    [Description("The mode the RFID reader is running in")]
    public Mode? Mode { get; set; }

    [DisplayName("Session")]
    [Description("The session is used to describe how often RFID tags reply")]
    public Session? Session { get; set; }

    [DisplayName("Target")]
    [Description("The target is used to select which tags respond to a reader")]
    public Target? Target { get; set; }

    /// <summary>
    /// The list type does not prevent two entries with the same port; the Unique marker on
    /// AntennaId labels the port number as the field meant to differ between entries.
    /// </summary>
    [DisplayName("Antennae")]
    [Description("Antenna-specific settings, overriding general settings")]
    public List<SettingsRfidAntenna> Antennae { get; set; }
    
    [DisplayName("Automatically stop")]
    [Description("Automatically stop after an attempt to read all tags in the field")]
    [DefaultValue(false)]
    public bool? AutomaticallyStop { get; set; }

    /// <summary>
    /// Each SettingsRfidTagFilter selects tags by a bit range and a mask within one memory bank.
    /// </summary>
    [DisplayName("Tag filters")]
    [Description("Filter tags before they are read")]
    public List<SettingsRfidTagFilter> TagFilters { get; set; }
    
    /// <summary>
    /// This is an estimate only; the default of 30 is metadata, and no Range attribute bounds it.
    /// </summary>
    [DisplayName("Tag population estimate")]
    [Description("Estimation of number of tags in the field of the reader, used to optimize performance")]
    [DefaultValue(30)]
    public int? TagPopulationEstimate { get; set; }

    [DisplayName("Radio mode")]
    [Description("Mode of the RFID radio, which is a trade-off between observation troughput and resilience")]
    public RadioMode? RadioMode { get; set; }

    /// <summary>
    /// TID and User memory both use SettingsRfidIncludeMemory, so each has its own word pointer and
    /// word count.
    /// </summary>
    [DisplayName("Include TID memory")]
    [Description("Include TID memory data in observations and actions. This slows down inventory")]
    public SettingsRfidIncludeMemory IncludeTidMemory { get; set; }
    
    [DisplayName("Include User memory")]
    [Description("Include User memory data in observations and actions. This slows down inventory")]
    public SettingsRfidIncludeMemory IncludeUserMemory { get; set; }
    
    /// <summary>
    /// Reserved memory uses a separate type, SettingsIncludeReservedMemory, rather than
    /// SettingsRfidIncludeMemory.
    /// </summary>
    [DisplayName("Include reserved memory")]
    [Description("Include reserved memory data in observations and actions. This slows down inventory")]
    public SettingsIncludeReservedMemory IncludeReservedMemory { get; set; }

    /// <summary>
    /// Once this object exists, both of its timing fields are marked Required.
    /// </summary>
    [DisplayName("Low duty-cycle (Impinj-only)")]
    [Description("Save energy and prevent field polution")]
    public SettingsRfidLowDutyCycle LowDutyCycle { get; set; }
    
    [DisplayName("Regulation and frequencies")]
    [Description("Choose the regulation configuration and used active frequencies")]
    public SettingsRfidRegulationAndFrequencies RegulationAndFrequencies { get; set; }
    
    [DisplayName("Auto trigger mode")]
    [Description("Make the reader auto detect nearby RFID tags and start reading accordingly")]    
    public SettingsRfidAutoTriggeredMode AutoTriggeredMode { get; set; }
}
