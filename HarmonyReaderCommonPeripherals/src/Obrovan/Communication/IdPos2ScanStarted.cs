/*
 * Payload of scan_started; its Timestamp is reported when reading turns on.
 */
namespace HarmonyReaderCommon.Peripherals.Obrovan.Communication;

public class IdPos2ScanStarted
{
    public int ScanId { get; set; }
    public DateTime Timestamp { get; set; }
}
