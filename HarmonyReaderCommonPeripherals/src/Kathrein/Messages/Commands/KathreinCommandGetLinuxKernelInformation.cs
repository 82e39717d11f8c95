using System;
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Asks the Linux status function for the kernel information, which holds the MAC address.
/// </summary>
public class KathreinCommandGetLinuxKernelInformation : KathreinMessage
{
    protected override CommandEnum Command => CommandEnum.CommandGetLinuxStatus;

    protected override List<byte> Parameters =>
        new(BitConverter.GetBytes((ushort)LinuxStatusFlagEnum.KernelInformation));
}
