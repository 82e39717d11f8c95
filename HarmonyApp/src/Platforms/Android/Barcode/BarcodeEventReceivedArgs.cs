/*
 * Carries a scanned barcode's type and its text value to subscribers.
 */
using HarmonyCommon.Models.ReadPoints.Actions;

namespace HarmonyApp.Platforms.Android.Barcode;

public class BarcodeEventReceivedArgs : EventArgs
{
    public BarcodeType Type { get; set; }

    public string Value { get; set; }
}
