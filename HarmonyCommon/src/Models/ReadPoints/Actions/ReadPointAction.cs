using System.Collections.Generic;
using HarmonyCommon.Models.Actions;
using HarmonyCommon.Models.Readers;

namespace HarmonyCommon.Models.ReadPoints.Actions;

/// <summary>
/// An event a ReadPoint reports to the backend, the counterpart of a trigger. The parameter
/// property that matches Type is set; TriggerId names the trigger that caused it, if any.
/// </summary>
public class ReadPointAction : ReadPointItem
{
    public ReadPointActionType Type { get; set; }
    public string? TriggerId { get; set; }
    public RfidActionParameters? Rfid { get; set; }
    public RfidEnabledParameters? RfidEnabled { get; set; }
    public RfidAccessResultParameters? RfidAccessResult { get; set; }
    public RfidStartReadingResultParameters? RfidStartReadingResult { get; set; }
    public int? RfidAntennaConnectionChangedPort { get; set; }
    public bool? RfidAntennaConnectionChangedNewState { get; set; }
    public HandheldTriggerParameters? HandheldTrigger { get; set; }
    public BarcodeActionParameters? Barcode { get; set; }
    public List<GpioState>? Gpi { get; set; }
}
