/*
 * Lists read point action kinds, each with a Display ShortName label. Values follow declaration
 * order from RfidArrive at 0 to RfidAntennaConnectionChanged at 19.
 */
using System.ComponentModel.DataAnnotations;

namespace HarmonyCommon.Models.ReadPoints.Actions;

public enum ReadPointActionType
{
    [Display(ShortName = "RFID Arrive")]
    RfidArrive,
    [Display(ShortName = "RFID Stay")]
    RfidStay,
    [Display(ShortName = "RFID Leave")]
    RfidLeave,
    [Display(ShortName = "RFID Current")]
    RfidCurrent,
    [Display(ShortName = "RFID Antenna Change")]
    RfidAntennaChange,
    [Display(ShortName = "RFID Access Result")]
    RfidAccessResult,
    [Display(ShortName = "RFID Start Reading Result")]
    RfidStartReadingResult,
    [Display(ShortName = "RFID Summary")]
    RfidSummary,
    [Display(ShortName = "RFID Enabled Change")]
    RfidEnabledChange,
    [Display(ShortName = "Handheld Trigger Change")]
    HandheldTriggerChange,
    [Display(ShortName = "GPI Change")]
    GpiChange,
    /// <summary>
    /// BarcodeRead is 11 here but 15 in ReadPointTriggerType, so converting between the two enums
    /// must go by name, not by number.
    /// </summary>
    [Display(ShortName = "Barcode Read")]
    BarcodeRead,
    [Display(ShortName = "No Barcode Read")]
    NoBarcodeRead,
    [Display(ShortName = "Printer Label Printed")]
    PrinterLabelPrinted,
    [Display(ShortName = "Automation Tunnel Container Enter")]
    AutomationTunnelContainerEnter,
    [Display(ShortName = "Automation Tunnel Container Exit")]
    AutomationTunnelContainerExit,
    [Display(ShortName = "Hook Result")]
    HookResult,
    [Display(ShortName = "State")]
    State,
    [Display(ShortName = "External")]
    External,
    /// <summary>
    /// Its ShortName repeats the member name rather than a spaced phrase like the others.
    /// </summary>
    [Display(ShortName = "RfidAntennaConnectionChanged")]
    RfidAntennaConnectionChanged,
}
