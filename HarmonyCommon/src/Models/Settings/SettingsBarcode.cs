using System.Collections.Generic;
using System.ComponentModel;
using HarmonyCommon.Models.ReadPoints.Actions;

namespace HarmonyCommon.Models.Settings;

/// <summary>
/// When Types is null the readers fall back to Constants.Barcode.DefaultTypes.
/// </summary>
public class SettingsBarcode : SettingsBase
{
    [DisplayName("Barcode types")]
    [Description("Barcode symbologies the scanner should decode")]
    public List<BarcodeType>? Types { get; set; }
}
