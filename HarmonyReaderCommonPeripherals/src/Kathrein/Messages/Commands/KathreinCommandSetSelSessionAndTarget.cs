using System.Collections.Generic;
using HarmonyCommon.Models.Settings;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Sets the session and the target; data: the session number and the target (0 = A, 1 = B, 2 = A and B), one byte each.
/// </summary>
public class KathreinCommandSetSelSessionAndTarget : KathreinMessage
{
    private readonly Session session;
    private readonly Target target;

    public KathreinCommandSetSelSessionAndTarget(Session session, Target target)
    {
        this.session = session;
        this.target = target;
    }

    protected override CommandEnum Command => CommandEnum.CommandSetSelSessionAndTarget;

    protected override List<byte> Parameters => new() { (byte)session, (byte)target };
}
