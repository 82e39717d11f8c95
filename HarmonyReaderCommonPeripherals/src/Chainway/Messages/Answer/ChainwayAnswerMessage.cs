using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.Chainway.Messages.Answer;

/// <summary>
/// An answer frame of the reader: A5 5A, the length of the whole frame as u16 big-endian, the answer
/// code (the command code plus one), the data, the XOR of the bytes from the length through the data,
/// and 0D 0A. For example the answer 01 to setting the power (0x10) is A5 5A 00 09 11 01 19 0D 0A.
/// </summary>
public abstract class ChainwayAnswerMessage
{
    protected ChainwayAnswerMessage(List<byte> bytes)
    {
        Data = bytes;
    }

    protected List<byte> Data { get; }

    /// <summary>
    /// Reads the next frame and returns its answer, or null for a frame with a wrong check byte,
    /// a wrong end, an unknown code or data that cannot be read.
    /// </summary>
    public static async Task<ChainwayAnswerMessage?> ParseFromChannel(ChannelReader<byte> channelReader,
        CancellationToken cancellationToken)
    {
        // Bytes before the header are skipped.
        var previous = (byte)0;
        var current = await channelReader.ReadAsync(cancellationToken);
        while (previous != 0xA5 || current != 0x5A)
        {
            previous = current;
            current = await channelReader.ReadAsync(cancellationToken);
        }

        var frame = new List<byte>
            { await channelReader.ReadAsync(cancellationToken), await channelReader.ReadAsync(cancellationToken) };
        var length = frame[0] << 8 | frame[1];
        for (var i = 4; i < length; i++)
        {
            frame.Add(await channelReader.ReadAsync(cancellationToken));
        }

        if (frame.Count < 6 || frame[^2] != 0x0D || frame[^1] != 0x0A)
        {
            Log.Warning("Chainway frame of length {Length} does not end with 0D 0A", length);
            return null;
        }

        var check = (byte)0;
        for (var i = 0; i < frame.Count - 3; i++)
        {
            check ^= frame[i];
        }

        if (check != frame[^3])
        {
            Log.Warning("Chainway frame check {Check:X2} does not match {Expected:X2}", frame[^3], check);
            return null;
        }

        var answerCode = frame[2];
        var data = frame.GetRange(3, frame.Count - 6);
        try
        {
            switch (answerCode)
            {
                case 0x11:
                    return new ChainwaySetTransmitPowerAnswerMessage(data);
                case 0x21:
                    return new ChainwaySetGen2ParametersAnswerMessage(data);
                case 0x83:
                    return new ChainwayStartContinuousTagInventoryAnswerMessage(data);
                case 0x8D:
                    return new ChainwayStopContinuousTagInventoryAnswerMessage(data);
                default:
                    Log.Warning("Unhandled Chainway answer {AnswerCode:X2}", answerCode);
                    return null;
            }
        }
        catch (Exception ex)
        {
            Log.Warning("Unable to read Chainway answer {AnswerCode:X2}: {Message}", answerCode, ex.Message);
            return null;
        }
    }
}
