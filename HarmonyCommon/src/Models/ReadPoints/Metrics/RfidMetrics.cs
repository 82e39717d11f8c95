using System.Collections.Generic;
using HarmonyCommon.Models.Readers;

namespace HarmonyCommon.Models.ReadPoints.Metrics;

public class RfidMetrics
{
    public bool? Connected { get; set; }
    public bool? Enabled { get; set; }
    public List<AntennaConnectionStatus>? AntennaConnectionStatuses { get; set; }
    /// <summary>
    /// Observations since the previous metrics, in total and per antenna / per frequency (MHz).
    /// </summary>
    public int? Observations { get; set; }
    public List<KeyValuePair<int?, int>>? ObservationsPerAntenna { get; set; }
    public List<KeyValuePair<decimal?, int>>? ObservationsPerFrequency { get; set; }
}
