using System.Collections.Generic;
using System.Text;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Device type; data: the length and the ASCII name.
/// </summary>
public class KathreinResponseGetDeviceTypeNumber : KathreinMessage
{
    public KathreinResponseGetDeviceTypeNumber(ResultFlagEnum resultFlag, List<byte> data) : base(resultFlag)
    {
        DeviceTypeNumber = Encoding.ASCII.GetString(data.ToArray(), 1, data[0]);
    }

    public string DeviceTypeNumber { get; }
}
