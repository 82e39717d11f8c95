/*
 * Holds one EPC's observations as separate lists of timestamps, RSSI values, antennas, speeds,
 * frequencies and phases, plus an optional stray flag and score.
 */
using System.Collections.Generic;
using HarmonyCommon.Models.ElectronicProductCode;

namespace HarmonyCommon.Models.ReadPoints;

public class AutomationEpcDetails
{
    public Epc Epc { get; set; }
    public List<double> RelativeTimestamps { get; set; }
    public List<double> RssiValues { get; set; }
    public List<int> Antennas { get; set; }
    /// <summary>
    /// Speeds are paired with their own SpeedRelativeTimestamps list rather than
    /// RelativeTimestamps, and their entries may be null.
    /// </summary>
    public List<double?> Speeds { get; set; }
    public List<double?> SpeedRelativeTimestamps { get; set; }
    public List<decimal?> Frequencies { get; set; }
    public List<double?> Phases { get; set; }
    public bool? Stray { get; set; }
    public float? Score { get; set; }
}
