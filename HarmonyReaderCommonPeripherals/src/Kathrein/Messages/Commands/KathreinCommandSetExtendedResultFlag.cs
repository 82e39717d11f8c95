using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Chooses the extra fields of every tag report; data: the mask as one byte.
/// </summary>
public class KathreinCommandSetExtendedResultFlag : KathreinMessage
{
    private readonly ExtendedResultMaskEnum mask;

    public KathreinCommandSetExtendedResultFlag(ExtendedResultMaskEnum mask)
    {
        this.mask = mask;
    }

    protected override CommandEnum Command => CommandEnum.CommandSetExtendedResultFlag;

    protected override List<byte> Parameters => new() { (byte)mask };
}
