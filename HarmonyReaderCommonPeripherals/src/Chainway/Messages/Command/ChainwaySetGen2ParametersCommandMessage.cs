using System.Collections.Generic;
using HarmonyCommon.Models.Settings;

namespace HarmonyReaderCommon.Peripherals.Chainway.Messages.Command;

/// <summary>
/// Sets the Gen2 inventory parameters (0x20); data: session (0-3), target (0 = A, 1 = B, 2 = A and
/// B) and Q (0-15), one byte each.
/// </summary>
public class ChainwaySetGen2ParametersCommandMessage : ChainwayCommandMessage
{
    private readonly Session session;
    private readonly Target target;
    private readonly byte q;

    public ChainwaySetGen2ParametersCommandMessage(Session session, Target target, byte q)
    {
        this.session = session;
        this.target = target;
        this.q = q;
    }

    protected override byte Command => 0x20;

    protected override List<byte> Data => new() { (byte)session, (byte)target, q };
}
