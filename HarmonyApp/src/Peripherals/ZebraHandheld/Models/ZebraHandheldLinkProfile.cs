/*
 * Holds one link profile record built by ZebraCommandGetSupportedLinkProfiles, which copies each
 * field verbatim as a string from its matching response key; nothing is parsed or checked here.
 */
#nullable enable

namespace HarmonyApp.Peripherals.ZebraHandheld.Models;

public class ZebraHandheldLinkProfile
{
    public string? RfModeIndex { get; set; }
    public string? DivideRatio { get; set; }
    public string? Bdr { get; set; }
    public string? M { get; set; }
    public string? Flm { get; set; }
    public string? Pie { get; set; }
    public string? MinTari { get; set; }
    public string? MaxTari { get; set; }
    public string? StepTari { get; set; }
    public string? SpectralMaskIndicator { get; set; }
    public string? EpcHagtAndCConformance { get; set; }
}
