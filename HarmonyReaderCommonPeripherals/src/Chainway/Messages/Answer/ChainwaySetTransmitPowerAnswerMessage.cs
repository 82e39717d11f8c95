/*
 * Reads an answer to a transmit power change as a success flag.
 */
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Chainway.Messages.Answer;

public class ChainwaySetTransmitPowerAnswerMessage : ChainwayAnswerMessage
{
    public bool Success { get; set; }

    public ChainwaySetTransmitPowerAnswerMessage(List<byte> bytes) : base(bytes)
    {
        // Any first byte other than 1 means failure.
        Success = bytes[0] == 1;
    }
}
