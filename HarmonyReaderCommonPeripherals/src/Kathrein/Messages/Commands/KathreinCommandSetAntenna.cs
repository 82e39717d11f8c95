using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Enables an antenna port for the inventory; data: the port as one byte.
/// </summary>
public class KathreinCommandSetAntenna : KathreinMessage
{
    private readonly int port;

    public KathreinCommandSetAntenna(int port)
    {
        this.port = port;
    }

    protected override CommandEnum Command => CommandEnum.CommandSetAntenna;

    protected override List<byte> Parameters => new() { (byte)port };
}
