/*
 * Reads an answer to stopping continuous inventory as a success flag.
 */
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Chainway.Messages.Answer;

public class ChainwayStopContinuousTagInventoryAnswerMessage : ChainwayAnswerMessage
{
    public bool Success { get; set; }

    public ChainwayStopContinuousTagInventoryAnswerMessage(List<byte> dataBytes) : base(dataBytes)
    {
        // An empty payload throws here rather than reporting failure.
        Success = dataBytes[0] == 1;
    }
}
