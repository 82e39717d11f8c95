using System.Collections.Generic;
using HarmonyCommon.Models.ReadPoints.Actions;

namespace HarmonyCommon.Models.ReadPoints.Triggers
{
    /// <summary>
    /// Parameters used when the trigger type monitors for barcodes.
    /// </summary>
    public class BarcodeTriggerParameters
    {
        /// <summary>
        /// The list of barcode types to monitor for. This is required.
        /// </summary>
        public List<BarcodeType> Types { get; set; }
    }
}
