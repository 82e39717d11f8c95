/*
 * Holds the automation-controller settings as nullable properties. Their attributes supply display
 * names, descriptions, order 1 to 9, defaults and a unit. Value equality compares all nine
 * properties one by one, and GetHashCode feeds the same nine into a HashCode, so equal instances
 * hash alike.
 */
using HarmonyCommon.Models.Automation;
using HarmonyCommon.Models.SettingAttributes;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace HarmonyCommon.Models.Settings;

public class SettingsAutomation : SettingsBase, IEquatable<SettingsAutomation> {
    #region Enums

    /// <summary>
    /// Each member carries a Display ShortName that gives it a readable label in place of the
    /// identifier.
    /// </summary>
    public enum ControllerTypeEnum {
        [Display(ShortName = "Siemens S7 PLC")]
        SiemensS7Plc,
        [Display(ShortName = "Turck IO Link")]
        TurckIoLink
    }

    #endregion

    [DisplayName("Controller type")]
    [Description("The type of the automation controller to connect to")]
    [Required]
    [Display(Order = 1)]
    public ControllerTypeEnum? AutomationControllerType { get; set; }

    [DisplayName("Controller address")]
    [Description("Hostname or IP address of the controller to connect to")]
    [Display(Order = 2)]
    public string ControllerAddress { get; set; }

    [DisplayName("Auto-confirm buffer")]
    [Description("Automatically confirm any container entering the buffer")]
    [Display(Order = 3)]
    public bool? AutoConfirmBuffer { get; set; }

    [DisplayName("Conveyor time-out")]
    [Description("Time-out of conveyors to stop running after events")]
    [Display(Order = 4)]
    [DefaultValue(10000)]
    [UnitOfMeasure("ms")]
    public decimal? ConveyorTimeOut { get; set; }

    [DisplayName("Conveyor speed")]
    [Description("Speed of the conveyor, relative to the maximum speed")]
    [DefaultValue("SixtyPercent")]
    [Display(Order = 5)]
    public ConveyorSpeedEnum? ConveyorSpeed { get; set; }

    [DisplayName("In-feed conveyor")]
    [Description("Whether an in-feed conveyor is present")]
    [Display(Order = 6)]
    public bool? InFeedConveyor { get; set; }

    [DisplayName("Out-feed conveyor")]
    [Description("Whether an out-feed conveyor is present")]
    [Display(Order = 7)]
    public bool? OutFeedConveyor { get; set; }

    [DisplayName("Sorter unit")]
    [Description("Whether sorter unit for forward and exit lane is present")]
    [Display(Order = 8)]
    public bool? SorterUnit { get; set; }

    [DisplayName("Tunnel end sensor")]
    [Description("Whether there is a sensor present at the end of the tunnel")]
    [Display(Order = 9)]
    public bool? TunnelEndSensor { get; set; }

    /// <summary>
    /// Uses lifted nullable comparisons, so a property equals the other's only when both are null
    /// or both hold the same value. ControllerAddress compares as an ordinal, case-sensitive
    /// string, and 10000m equals 10000.0m.
    /// </summary>
    public bool Equals(SettingsAutomation other) {
        if (other == null) {
            return false;
        }

        if (ReferenceEquals(this, other)) {
            return true;
        }

        return (AutomationControllerType == other.AutomationControllerType &&
                ControllerAddress == other.ControllerAddress &&
                AutoConfirmBuffer == other.AutoConfirmBuffer &&
                ConveyorTimeOut == other.ConveyorTimeOut &&
                ConveyorSpeed == other.ConveyorSpeed &&
                InFeedConveyor == other.InFeedConveyor &&
                OutFeedConveyor == other.OutFeedConveyor &&
                SorterUnit == other.SorterUnit &&
                TunnelEndSensor == other.TunnelEndSensor);
    }

    public override bool Equals(object obj) {
        if (obj == null) {
            return false;
        }

        if (ReferenceEquals(this, obj)) {
            return true;
        }

        // An exact runtime-type match is required, so an instance of a derived type never equals a
        // base instance here.
        if (obj.GetType() != this.GetType()) {
            return false;
        }

        return Equals((SettingsAutomation)obj);
    }

    /// <summary>
    /// Hashes the same properties that Equals compares; a new property must be added to both
    /// methods.
    /// </summary>
    public override int GetHashCode() {
        HashCode hash = new HashCode();

        hash.Add(AutomationControllerType);
        hash.Add(ControllerAddress);
        hash.Add(AutoConfirmBuffer);
        hash.Add(ConveyorTimeOut);
        hash.Add(ConveyorSpeed);
        hash.Add(InFeedConveyor);
        hash.Add(OutFeedConveyor);
        hash.Add(SorterUnit);
        hash.Add(TunnelEndSensor);

        return hash.ToHashCode();
    }
}
