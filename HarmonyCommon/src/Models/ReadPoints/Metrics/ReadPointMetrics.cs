namespace HarmonyCommon.Models.ReadPoints.Metrics;

/// <summary>
/// Metrics a ReadPoint sends; each section is null when not reported this time.
/// </summary>
public class ReadPointMetrics : ReadPointItem
{
    public GeneralMetrics? General { get; set; }
    public RfidMetrics? Rfid { get; set; }
    public AutomationMetrics? Automation { get; set; }
}
