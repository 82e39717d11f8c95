using System;
using System.Collections.Generic;
using System.Text;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Sets the NTP server through the Linux status function; data: the sub-function, the length and the ASCII name.
/// </summary>
public class KathreinCommandSetNetworkInformation : KathreinMessage
{
    private readonly string ntpServer;

    public KathreinCommandSetNetworkInformation(string ntpServer)
    {
        this.ntpServer = ntpServer;
    }

    protected override CommandEnum Command => CommandEnum.CommandGetLinuxStatus;

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte>(BitConverter.GetBytes((ushort)LinuxStatusFlagEnum.SetNetworkInformation));
            var name = Encoding.ASCII.GetBytes(ntpServer ?? "");
            parameters.Add((byte)name.Length);
            parameters.AddRange(name);
            return parameters;
        }
    }
}
