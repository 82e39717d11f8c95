using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Sets the initial Q of the inventory; data: Q as one byte.
/// </summary>
public class KathreinCommandSetInitialQ : KathreinMessage
{
    private readonly int q;

    public KathreinCommandSetInitialQ(int q)
    {
        this.q = q;
    }

    protected override CommandEnum Command => CommandEnum.CommandSetInitialQ;

    protected override List<byte> Parameters => new() { (byte)q };
}
