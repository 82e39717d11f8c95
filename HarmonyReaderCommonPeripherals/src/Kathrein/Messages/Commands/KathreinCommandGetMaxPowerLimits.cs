using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Asks for the highest power of an antenna port; data: the port as one byte.
/// </summary>
public class KathreinCommandGetMaxPowerLimits : KathreinMessage
{
    private readonly int port;

    public KathreinCommandGetMaxPowerLimits(int port)
    {
        this.port = port;
    }

    protected override CommandEnum Command => CommandEnum.CommandGetMaxPowerLimits;

    protected override List<byte> Parameters => new() { (byte)port };
}
