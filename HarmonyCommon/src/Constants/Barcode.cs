/*
 * Supplies the seven barcode types used as the default set.
 */
using HarmonyCommon.Models.ReadPoints.Actions;

namespace HarmonyCommon.Constants;

public static class Barcode
{
    /// <summary>
    /// Because this is an expression body, each read returns a new list, so a caller can change it
    /// without affecting others.
    /// </summary>
    public static List<BarcodeType> DefaultTypes =>
        new()
        {
            BarcodeType.Code128, BarcodeType.DataMatrix, BarcodeType.Ean13,
            BarcodeType.Ean8, BarcodeType.QrCode, BarcodeType.UpcA, BarcodeType.UpcE0
        };
}
