/*
 * Holds printer settings: whether Harmony information is shown on the display, fonts to install on
 * connect, and darkness, speed, media, print method, positioning, sensor and reprint options. The
 * codes in parentheses in the descriptions, such as ~SD, ^PR or ezpl.print_width, name the printer
 * command or setting that each property corresponds to. The ranges, units and defaults are
 * metadata for validation and display, and nothing in this class sends commands or fills in
 * values.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using HarmonyCommon.Models.SettingAttributes;

namespace HarmonyCommon.Models.Settings;

public class SettingsPrinter : SettingsBase
{
    
    
    #region General

    [DisplayName("Show Harmony information")]
    [Description("Whether to show the active Workspace and ReadPoint on the display, this might obscure menus")]
    [DefaultValue(true)]
    public bool? ShowHarmonyInformationOnDisplay { get; set; }
    
    /// <summary>
    /// This has no DefaultValue, so null means no font list has been configured.
    /// </summary>
    [DisplayName("Installed Fonts")]
    [Description("One or more fonts that will be installed upon connecting the printer")]
    public List<string> InstalledFonts { get; set; }

    /// <summary>
    /// Darkness is an integer from 0 to 30, and the default is 10.
    /// </summary>
    [DisplayName("Darkness")]
    [Description("Darkness of printing (~SD)")]
    [DefaultValue(10)]
    [Range(0, 30)]
    public int? Darkness { get; set; }

    /// <summary>
    /// Print speed is given in inches per second, from 1 to 14; the default of 6 lies inside that
    /// range.
    /// </summary>
    [DisplayName("Print speed")]
    [Description("Set the print speed when printing (^PR)")]
    [DefaultValue(6)]
    [Range(1, 14)]
    [UnitOfMeasure("inches/sec")]
    public int? PrintSpeed { get; set; }

    /// <summary>
    /// Nullable enum without a DefaultValue, so null is the only unset state; PrintMethod and
    /// SensorType behave the same way.
    /// </summary>
    [DisplayName("Media type")]
    [Description("Specifies the media type being used (ezpl.media_type)")]
    public MediaType? MediaType { get; set; }
    
    [DisplayName("Print method")]
    [Description("Set the print method (ezpl.print_method)")]
    public PrintMethod? PrintMethod { get; set; }

    /// <summary>
    /// This is a signed offset, so negative and positive values move the rest position in opposite
    /// directions, and validation accepts -120 to 120 dot rows.
    /// </summary>
    [DisplayName("Tear-off adjust position")]
    [Description(
        "Adjust the rest position of the media after a label is printed, which changes the position at which the label is torn or cut (~TA)")]
    [DefaultValue(0)]
    [Range(-120, 120)]
    [UnitOfMeasure("dot rows")]
    public int? TearOffAdjustPosition { get; set; }

    /// <summary>
    /// Unlike the other numeric printer settings, this has neither DefaultValue nor Range, so any
    /// int passes validation.
    /// </summary>
    [DisplayName("Print width")]
    [Description("Set the print width (ezpl.print_width)")]
    public int? PrintWidth { get; set; }

    /// <summary>
    /// This is a signed offset in dot rows, and validation accepts values from -240 to 240.
    /// </summary>
    [DisplayName("Label top")]
    [Description(
        "Moves the entire label format a maximum of 120 dot rows up or down from its current position, in relation to the top edge of the label (^LT)")]
    [DefaultValue(0)]
    [Range(-240, 240)]
    [UnitOfMeasure("dot rows")]
    public int? LabelTop { get; set; }

    /// <summary>
    /// Range -9999 to 9999 dots permits negative margin offsets as well as positive ones.
    /// </summary>
    [DisplayName("Left position")]
    [Description("This command sets the label’s left margin offset in dots (zpl.left_position)")]
    [DefaultValue(0)]
    [Range(-9999, 9999)]
    [UnitOfMeasure("dots")]
    public int? LeftPosition { get; set; }

    [DisplayName("Sensor type")]
    [Description("Select the sensor type used to do media detection (^JS)")]
    public SensorType? SensorType { get; set; }

    /// <summary>
    /// The description ties reprinting to Ribbon Out, Media Out and Head Open errors only, and the
    /// default is false.
    /// </summary>
    [DisplayName("Reprint after error")]
    [Description("Whether to reprint a partially printed label caused by a Ribbon Out, Media Out, or Head Open error condition (^JZ)")]
    [DefaultValue(false)]
    public bool? ReprintAfterError { get; set; }

    #endregion
}
