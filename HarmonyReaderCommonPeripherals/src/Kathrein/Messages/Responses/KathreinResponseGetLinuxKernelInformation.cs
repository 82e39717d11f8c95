using System.Collections.Generic;
using System.Linq;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Kernel information; data: the six bytes of the MAC address, written as 00:17:9E:00:00:01.
/// </summary>
public class KathreinResponseGetLinuxKernelInformation : KathreinMessage
{
    public KathreinResponseGetLinuxKernelInformation(ResultFlagEnum resultFlag, List<byte> data) : base(resultFlag)
    {
        MacAddress = string.Join(":", data.Take(6).Select(b => b.ToString("X2")));
    }

    public string MacAddress { get; }
}
