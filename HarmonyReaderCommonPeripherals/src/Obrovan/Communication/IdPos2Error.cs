/*
 * Holds the code and description of an error reply from the device.
 */
using Newtonsoft.Json;

namespace HarmonyReaderCommon.Peripherals.Obrovan.Communication;

public class IdPos2Error
{
    public int Code { get; set; }
    public string Description { get; set; } = null!;
}
