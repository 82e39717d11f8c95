using System;
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Asks the Linux status function for the network information, which holds the NTP server.
/// </summary>
public class KathreinCommandGetNetworkInformation : KathreinMessage
{
    protected override CommandEnum Command => CommandEnum.CommandGetLinuxStatus;

    protected override List<byte> Parameters =>
        new(BitConverter.GetBytes((ushort)LinuxStatusFlagEnum.GetNetworkInformation));
}
