/*
 * Reads an answer to a Gen2 parameter write as a success flag.
 */
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Chainway.Messages.Answer;

public class ChainwaySetGen2ParametersAnswerMessage : ChainwayAnswerMessage
{
    public bool Success { get; set; }

    public ChainwaySetGen2ParametersAnswerMessage(List<byte> bytes) : base(bytes)
    {
        // Only a first byte of 1 counts as success.
        Success = bytes[0] == 1;
    }
}
