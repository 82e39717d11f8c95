/*
 * Peripheral that reads barcodes on request: a read raises OnBarcodeRead with its parameters, and
 * a miss raises OnNoBarcodeRead.
 */
using HarmonyCommon.Models.ReadPoints.Actions;

namespace HarmonyReaderCommon.Interfaces.PeripheralInterface;

public interface IPeripheralBarcodeInterface : IPeripheralInterface
{
    public event Action OnNoBarcodeRead;
    public event Action<BarcodeActionParameters> OnBarcodeRead;
    public Task BarcodeRead();
}
