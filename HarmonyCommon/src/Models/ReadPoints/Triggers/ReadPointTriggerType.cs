/*
 * Lists read point trigger kinds with Display ShortName labels, valued by position from 0
 * (RfidStartReading) to 21 (RotateAntennas). Members are mostly grouped by prefix (Rfid, Printer,
 * Automation), followed by device and system commands.
 */
using System.ComponentModel.DataAnnotations;

namespace HarmonyCommon.Models.ReadPoints.Triggers;

/// <summary>
/// The type of trigger
/// </summary>
public enum ReadPointTriggerType
{
    [Display(ShortName = "RFID Start Reading")]
    RfidStartReading,
    
    [Display(ShortName = "RFID Stop Reading")]
    RfidStopReading,

    [Display(ShortName = "RFID Access")]
    RfidAccess,
    
    [Display(ShortName = "Printer Print")]
    PrinterPrint,
    
    [Display(ShortName = "Printer Pause")]
    PrinterPause,
    
    [Display(ShortName = "Printer Clear Buffer")]
    PrinterClearBuffer,
    
    [Display(ShortName = "Printer Calibrate")]
    PrinterCalibrate,
    
    [Display(ShortName = "Automation User Attention Required")]
    AutomationUserAttentionRequired,
    
    [Display(ShortName = "Automation Buffer Confirm Container")]
    AutomationBufferConfirmContainer,
    
    [Display(ShortName = "Automation Tunnel Update Container")]
    AutomationTunnelUpdateContainer,
    
    [Display(ShortName = "Automation Sorter Accept Container")]
    AutomationSorterAcceptContainer,
    
    [Display(ShortName = "Exit For Upgrade")]
    ExitForUpgrade,

    [Display(ShortName = "Update Device Firmware")]
    UpdateDeviceFirmware,
    
    [Display(ShortName = "GPO Change")]
    GpoChange,
    
    [Display(ShortName = "Sound Play")]
    SoundPlay,
    [Display(ShortName = "Barcode Read")]
    BarcodeRead,
    
    [Display(ShortName = "Send State")]
    SendState,

    [Display(ShortName = "Reboot")]
    Reboot,
    
    /// <summary>
    /// RfidClear is 18, apart from the other Rfid members at 0 to 2, so a check for RFID triggers
    /// cannot use a numeric range.
    /// </summary>
    [Display(ShortName = "RFID Clear")]
    RfidClear,
    
    [Display(ShortName = "Stream Metrics")]
    StreamMetrics,
    
    [Display(ShortName = "Stream Observations")]
    StreamObservations,
    
    /// <summary>
    /// Last member, at 21. Adding new kinds after it leaves every existing number unchanged, while
    /// inserting above it shifts them.
    /// </summary>
    [Display(ShortName = "Rotate Antennas")]
    RotateAntennas,
}
