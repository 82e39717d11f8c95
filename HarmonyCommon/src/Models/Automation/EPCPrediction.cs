/*
 * Holds one EPC with a stray flag and a confidence given as a whole percentage.
 */
using HarmonyCommon.Models.ElectronicProductCode;

namespace HarmonyCommon.Models.Automation;

public class EpcPrediction
{
    public Epc? Epc { get; set; }
    public bool Stray { get; set; }
    public int ConfidenceScorePercentage { get; set; }
}
