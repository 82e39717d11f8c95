using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Asks for the power of an antenna port; data: the port as one byte.
/// </summary>
public class KathreinCommandGetPortPower : KathreinMessage
{
    private readonly int port;

    public KathreinCommandGetPortPower(int port)
    {
        this.port = port;
    }

    protected override CommandEnum Command => CommandEnum.CommandGetPortPower;

    protected override List<byte> Parameters => new() { (byte)port };
}
