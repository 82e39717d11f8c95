/*
 * Carries the parameters for one automation container: a reference, an optional expected quantity
 * and cancel-confirm flag, EPC predictions, per-EPC observation details, and optional timing and
 * conveyor-speed values.
 */
using System.Collections.Generic;
using HarmonyCommon.Models.Automation;

namespace HarmonyCommon.Models.ReadPoints;

public class AutomationContainerParameters
{
    public string Reference { get; set; }
    public int? ExpectedQuantity { get; set; }
    public bool? CancelConfirm { get; set; }
    public List<EpcPrediction> EpcPredictions { get; set; }
    public List<AutomationEpcDetails> EpcDetails { get; set; }
    
    public double? ContainerPassedAntennaTimeMilliseconds { get; set; }
    public double? ConveyorSpeedMeterPerSecond { get; set; }
    public double? ObservationsPreAntennaTimeoutMilliseconds { get; set; }
    public double? ObservationsPostAntennaTimeoutMilliseconds { get; set; }
    /// <summary>
    /// This is a non-nullable bool, unlike the optional values above it, so an unset value reads as
    /// false rather than null.
    /// </summary>
    public bool TunnelIsClosed { get; set; }
}
