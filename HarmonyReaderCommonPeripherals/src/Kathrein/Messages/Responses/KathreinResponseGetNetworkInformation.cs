using System.Collections.Generic;
using System.Text;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Network information; data: the length and the ASCII name of the NTP server, empty when none is set.
/// </summary>
public class KathreinResponseGetNetworkInformation : KathreinMessage
{
    public KathreinResponseGetNetworkInformation(ResultFlagEnum resultFlag, List<byte> data) : base(resultFlag)
    {
        NtpServer = Encoding.ASCII.GetString(data.ToArray(), 1, data[0]);
    }

    public string NtpServer { get; }
}
