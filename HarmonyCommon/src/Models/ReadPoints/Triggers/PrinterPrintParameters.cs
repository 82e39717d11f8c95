namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    /// <summary>
    /// The ZPL is passed on as given, without any check.
    /// </summary>
    public class PrinterPrintParameters
    {
        /// <summary>
        /// The ZPL code to print.
        /// </summary>
        public string Zpl { get; set; }
    }
}
