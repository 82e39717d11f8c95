/*
 * Builds outgoing reader frames and turns incoming bytes into reply objects. Command subclasses
 * supply Command and Parameters, and Serialize wraps them in a data frame. Reply subclasses are
 * built only by Parse, which ParseFromChannel calls once it has cut a whole data frame out of the
 * byte channel. A reply's ResultFlag comes from the payload, while commands keep the enum's
 * default. Two concurrent callers on one reader would each take some of a frame's bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;
using Serilog;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages;

/// <summary>
/// A KBRP message over Ethernet. A data frame is 5A 50, the payload length as u32 little-endian,
/// the payload and A5; a keep-alive ping is 5A 5F A5. The payload starts with the message id as u16
/// little-endian (0x0111 gives 11 01); replies (id | 0x8000, streamed data id | 0xC000) follow it
/// with a result flag byte and their data.
/// </summary>
public abstract class KathreinMessage
{
    private const byte StartByte = 0x5A;
    private const byte DataFrameByte = 0x50;
    private const byte EndByte = 0xA5;

    /// <summary>
    /// A frame whose next byte does not arrive within this time is dropped.
    /// </summary>
    private const int InterByteTimeoutInMs = 100;

    /// <summary>
    /// Used by commands, whose ResultFlag stays at the enum's default value.
    /// </summary>
    protected KathreinMessage()
    {
    }

    /// <summary>
    /// Used by replies to keep the result flag that Parse read from byte 2 of the payload.
    /// </summary>
    protected KathreinMessage(ResultFlagEnum resultFlag)
    {
        ResultFlag = resultFlag;
    }

    public ResultFlagEnum ResultFlag { get; }

    /// <summary>
    /// Only commands are sent, so only they name a command.
    /// </summary>
    protected virtual CommandEnum Command => default;

    /// <summary>
    /// A new list is made on every read, so commands without data send a payload of just the
    /// two-byte id.
    /// </summary>
    protected virtual List<byte> Parameters => new();

    public byte[] Serialize()
    {
        var payload = new List<byte>();
        // On a little-endian host, id 0x0111 with one parameter byte 02 gives payload 11 01 02,
        // and the frame becomes 5A 50 03 00 00 00 11 01 02 A5.
        payload.AddRange(BitConverter.GetBytes((ushort)Command));
        payload.AddRange(Parameters);

        var frame = new List<byte> { StartByte, DataFrameByte };
        // The length counts only the payload, not the start, type, length or end bytes.
        frame.AddRange(BitConverter.GetBytes((uint)payload.Count));
        frame.AddRange(payload);
        frame.Add(EndByte);
        return frame.ToArray();
    }

    /// <summary>
    /// Reads the next frame and returns its reply, or null for a frame that is cut off, badly
    /// terminated, unknown or cannot be read.
    /// </summary>
    public static async Task<KathreinMessage?> ParseFromChannel(ChannelReader<byte> channelReader,
        CancellationToken cancellationToken)
    {
        // Only a data frame, an error or a timeout leaves the loop; skipped bytes and pings go
        // round again.
        while (true)
        {
            // Bytes before a start byte are skipped.
            if (await channelReader.ReadAsync(cancellationToken) != StartByte)
            {
                continue;
            }

            // A linked source per frame: cancelling the caller's token still stops the read, and
            // the source's own timer marks a stalled frame. It is disposed at the end of each
            // pass, including after a ping.
            using var timeoutCancellationTokenSource =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The timer starts at the start byte, and only ReadBytes restarts it. The frame type
            // byte, the ping's last byte and the first length byte therefore share this first 100
            // ms window.
            timeoutCancellationTokenSource.CancelAfter(InterByteTimeoutInMs);
            try
            {
                var frameType = await channelReader.ReadAsync(timeoutCancellationTokenSource.Token);
                if (frameType == (byte)CommandEnum.CommandPing)
                {
                    // The ping's last byte is dropped without being checked against the end byte.
                    await channelReader.ReadAsync(timeoutCancellationTokenSource.Token);
                    continue;
                }

                if (frameType != DataFrameByte)
                {
                    Log.Warning("Unknown Kathrein frame type {FrameType:X2}", frameType);
                    // Returns null instead of resynchronising, so the caller has to call again to
                    // read the next frame.
                    return null;
                }

                var length = BitConverter.ToUInt32(
                    await ReadBytes(channelReader, 4, timeoutCancellationTokenSource, cancellationToken));
                var payload = await ReadBytes(channelReader, (int)length, timeoutCancellationTokenSource,
                    cancellationToken);
                // The list pattern matches only a single byte equal to EndByte.
                if (await ReadBytes(channelReader, 1, timeoutCancellationTokenSource, cancellationToken) is not
                    [EndByte])
                {
                    Log.Warning("Kathrein frame not terminated by {EndByte:X2}", EndByte);
                    return null;
                }

                return Parse(payload);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                // Reached only when the timer fired; if the caller's token was cancelled, the
                // exception leaves the method.
                Log.Warning("Dropped an incomplete Kathrein frame");
                return null;
            }
        }
    }

    /// <summary>
    /// Fills the array in order, and a count of zero reads nothing.
    /// </summary>
    private static async Task<byte[]> ReadBytes(ChannelReader<byte> channelReader, int count,
        CancellationTokenSource timeoutCancellationTokenSource, CancellationToken cancellationToken)
    {
        var bytes = new byte[count];
        for (var i = 0; i < count; i++)
        {
            bytes[i] = await channelReader.ReadAsync(timeoutCancellationTokenSource.Token);
            // Restarts the window after each byte, so a long payload may take any time as long as
            // no gap reaches 100 ms.
            timeoutCancellationTokenSource.CancelAfter(InterByteTimeoutInMs);
        }

        return bytes;
    }

    private static KathreinMessage? Parse(byte[] payload)
    {
        // Payload layout: bytes 0-1 hold the id, byte 2 the result flag, and the rest the data.
        // For example, 11 81 00 2A gives id 0x8111, flag 0 and data 2A.
        var response = (ResponseEnum)BitConverter.ToUInt16(payload, 0);
        var resultFlag = (ResultFlagEnum)payload[2];
        var data = new List<byte>(payload[3..]);
        // The reply is still built after the warning, so callers see the flag in ResultFlag.
        if (resultFlag != ResultFlagEnum.ResultFlagNoError)
        {
            Log.Warning("Kathrein reply {Response} has result flag {ResultFlag}", response, resultFlag);
        }

        // Reply constructors read their data at fixed offsets, so data that is too short throws
        // here and yields null through the catch.
        try
        {
            return response switch
            {
                ResponseEnum.ResponseSetExtendedResultFlag => new KathreinResponseSetExtendedResultFlag(resultFlag),
                ResponseEnum.ResponseGetDeviceSerialNumber => new KathreinResponseGetDeviceSerialNumber(resultFlag, data),
                ResponseEnum.ResponseGetDeviceTypeNumber => new KathreinResponseGetDeviceTypeNumber(resultFlag, data),
                ResponseEnum.ResponseGetMaxPowerLimits => new KathreinResponseGetMaxPowerLimits(resultFlag, data),
                ResponseEnum.ResponseSetInitialQ => new KathreinResponseSetInitialQ(resultFlag),
                ResponseEnum.ResponseSetSelSessionAndTarget => new KathreinResponseSetSelSessionAndTarget(resultFlag),
                ResponseEnum.ResponseSetPortPower => new KathreinResponseSetPortPower(resultFlag),
                ResponseEnum.ResponseSetAntenna => new KathreinResponseSetAntenna(resultFlag),
                ResponseEnum.ResponseGetPortPower => new KathreinResponseGetPortPower(resultFlag),
                ResponseEnum.StartResponseASyncGetEpcsRaw => new KathreinResponseStartAsyncEpCsRaw(resultFlag),
                ResponseEnum.ResponseASyncGetEpCsRaw => new KathreinResponseAsyncGetEpcsRaw(resultFlag, data),
                ResponseEnum.ResponseASyncStopCommand => new KathreinResponseStopCommand(resultFlag),
                ResponseEnum.ResponseGetAntennaList => new KathreinResponseGetAntennaList(resultFlag, data),
                // Linux status replies echo the requested sub-function as u16 before their data.
                ResponseEnum.ResponseGetLinuxStatus => (LinuxStatusFlagEnum)BitConverter.ToUInt16(payload, 3) switch
                {
                    LinuxStatusFlagEnum.KernelInformation => new KathreinResponseGetLinuxKernelInformation(resultFlag, data.GetRange(2, data.Count - 2)),
                    LinuxStatusFlagEnum.GetNetworkInformation => new KathreinResponseGetNetworkInformation(resultFlag, data.GetRange(2, data.Count - 2)),
                    LinuxStatusFlagEnum.SetNetworkInformation => new KathreinResponseSetNetworkInformation(resultFlag),
                    var linuxStatusFlag => Unknown($"{response} {linuxStatusFlag}")
                },
                _ => Unknown(response.ToString())
            };
        }
        catch (Exception ex)
        {
            Log.Warning("Unable to read Kathrein reply {Response}: {Message}", response, ex.Message);
            return null;
        }
    }

    private static KathreinMessage? Unknown(string response)
    {
        // Gives null like an unreadable frame, so callers cannot tell an unhandled reply from a
        // broken one.
        Log.Warning("Unhandled Kathrein reply {Response}", response);
        return null;
    }
}
