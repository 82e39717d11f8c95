namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    /// <summary>
    /// Carries only the flag that says whether the printer should be paused.
    /// </summary>
    public class PrinterPauseParameters
    {
        /// <summary>
        /// Whether or not to pause the printer.
        /// </summary>
        public bool Pause { get; set; }
    }
}
