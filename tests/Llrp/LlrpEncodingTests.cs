/*
 * Checks LLRP encoding and parsing on raw bytes and bit lists. Parameters are built with
 * GetBoolList and parsed back through their bit-list constructors, and a message is built with
 * GetByteArray. Whole messages are parsed from hex that is fed byte by byte into a channel and
 * read by LlrpMessage.ParseFromChannel.
 */
using System.Collections;
using System.Threading.Channels;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Messages;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

namespace Harmony.Tests.Llrp;

/// <summary>
/// The LLRP framing rules the reader jobs rest on: message header, TLV/TV parameters, bit fields.
/// </summary>
public class LlrpEncodingTests
{
    /// <summary>
    /// The spaces in the hex are only for reading. Each byte goes into an unbounded channel, and
    /// the parser consumes its reader.
    /// </summary>
    private static Task<LlrpMessage> Parse(string hex)
    {
        var channel = Channel.CreateUnbounded<byte>();
        foreach (var b in Convert.FromHexString(hex.Replace(" ", "")))
            channel.Writer.TryWrite(b);
        return LlrpMessage.ParseFromChannel(channel.Reader, CancellationToken.None);
    }

    /// <summary>The TLV body after its 32-bit header, as a parse constructor takes it.</summary>
    private static LlrpListBool Body(LlrpListBool tlv) => tlv.GetRange(32, tlv.Length - 32);

    [Fact]
    public void MessageHeaderCarriesVersionTypeLengthAndId()
    {
        // Set on the type, so it holds for messages built afterwards, and the header's 3-bit
        // version field then holds 1.
        LlrpMessage.SupportedVersion = VersionEnum.LlrpV101;
        var message = new DeleteRoSpecMessage { RoSpecId = 0x01020304 };

        var bytes = message.GetByteArray();

        // 3 reserved | version 1 | type 21, length 14 (10 header + 4 body), id, body.
        Assert.Equal("0415", Convert.ToHexString(bytes, 0, 2));
        Assert.Equal("0000000E", Convert.ToHexString(bytes, 2, 4));
        // The test does not set the id. The header carries the message's own id, big-endian in
        // bytes 6 to 9.
        Assert.Equal(message.MessageId, System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(6)));
        Assert.Equal("01020304", Convert.ToHexString(bytes, 10, 4));
    }

    [Fact]
    public async Task RoAccessReportWithTlvAndTvParametersIsParsed()
    {
        // TagReportData(240){EPCData(241) 128 bits, AntennaID 2, PeakRSSI -61, FirstSeenUTC 1 s,
        // unknown TLV 999 (skipped), C1G2PC 0x4000, AccessSpecID 7, C1G2ReadOpSpecResult{0, op 1, 2 words}}
        var report = await Parse(
            "043D 0000004D 0000002A" +
            "00F0 0043" +
            "00F1 0016 0080 E2801160600002000000000000000001" +
            "81 0002" + "86 C3" + "82 00000000000F4240" +
            "03E7 0006 ABCD" +
            "8C 4000" + "90 00000007" +
            "015D 000D 00 0001 0002 1234 5678");

        // The lengths add up: the header's 0x4D = 77 bytes is 10 header bytes plus TagReportData's
        // 0x43 = 67, and the message id is 0x2A = 42. TV parameters such as 0x81 and 0x86 have the
        // top bit set and no length field, so their size follows from their type. The unknown TLV
        // 999 carries its length of 6, so it can be skipped.
        var tag = Assert.Single(Assert.IsType<RoAccessReportMessage>(report).InventoryAccessReportData);
        Assert.Equal("E2801160600002000000000000000001", Convert.ToHexString(tag.EpcData!.Epc));
        Assert.Equal(2, tag.AntennaId!.AntennaId);
        // The PeakRSSI byte 0xC3 is 195 unsigned, read as signed 195 - 256 = -61.
        Assert.Equal(-61, tag.PeakRssi!.PeakRssi);
        // 0xF4240 is 1,000,000 microseconds, one second after the epoch.
        Assert.Equal(DateTime.UnixEpoch.AddSeconds(1), tag.FirstSeenTimestampUtc!.UtcTimestamp);
        Assert.Equal(0x4000, Assert.IsType<C1G2PcParameter>(Assert.Single(tag.AirProtocolTagData!)).PcBits);
        Assert.Equal(7u, tag.AccessSpecId!.AccessSpecId);
        var read = Assert.IsType<C1G2ReadOpSpecResultParameter>(Assert.Single(tag.OpSpecResultList!));
        Assert.Equal([0x1234, 0x5678], read.ReadData);
        Assert.Equal(42u, report.MessageId);
    }

    [Fact]
    public async Task ReplyKeepsTheRequestIdAndErrorStatusIsRead()
    {
        // Length 0x12 = 18 is the 10-byte header plus one 8-byte status parameter. The id
        // 0x12345678 sits in the header's id field.
        var error = await Parse("0464 00000012 12345678 011F 0008 006D 0000");

        Assert.Equal(0x12345678u, error.MessageId);
        Assert.Equal(StatusCodeEnum.MUnsupportedMessage, Assert.IsType<ErrorMessage>(error).LlrpStatus.StatusCode);
    }

    [Fact]
    public async Task SetReservedHeaderBitsAreRejected()
    {
        // 0x84 sets the top of the three reserved bits but keeps the same version and type as a
        // valid 0x0415 header, so parsing must throw.
        await Assert.ThrowsAnyAsync<Exception>(() => Parse("8415 0000000A 00000001"));
    }

    [Fact]
    public void TargetTagBitFieldsRoundTrip()
    {
        var target = new C1G2TargetTagParameter
        {
            Mb = MemoryBankEnum.User, Match = true, Pointer = 32,
            TagMask = new BitArray(new[] { true, false, true, true }),
            TagData = new BitArray(new[] { false, true, true, false }),
        };

        var bits = target.GetBoolList();
        // GetBoolList includes the 32-bit TLV header, and Body strips it because the parse
        // constructor takes only the body.
        var parsed = new C1G2TargetTagParameter(Body(bits));

        // 2-bit bank, match bit, 5 reserved, then pointer: byte 0 of the body is 11 1 00000.
        Assert.Equal([true, true, true, false], bits.Array[32..36]);
        Assert.Equal(MemoryBankEnum.User, parsed.Mb);
        Assert.True(parsed.Match);
        Assert.Equal(32, parsed.Pointer);
        // Mask and data are four bits each, so both bit lengths must survive the round trip.
        Assert.Equal(target.TagMask, parsed.TagMask);
        Assert.Equal(target.TagData, parsed.TagData);
    }

    [Fact]
    public void ReceiveSensitivityIsReadAsASignedValue()
    {
        // Index 1, sensitivity -8500 (0xDECC).
        var bits = new LlrpListBool(Convert.FromHexString("0001DECC").SelectMany(b => Enumerable.Range(0, 8).Select(i => (b & (0x80 >> i)) != 0)));

        // Unsigned, 0xDECC would be 57036; as a signed 16-bit value it is 57036 - 65536 = -8500.
        Assert.Equal(-8500, new ReceiveSensitivityTableEntryParameter(bits).ReceiveSensitivityValue);
    }

    [Fact]
    public void EnumsAreWrittenAtTheirWireWidth()
    {
        var state = new EventNotificationStateParameter { EventType = EventTypeEnum.AntennaEvent, NotificationState = true };

        var bits = state.GetBoolList();
        var parsed = new EventNotificationStateParameter(Body(bits));

        // 16-bit event type, 1 bit state, 7 reserved: a 7-byte TLV.
        Assert.Equal(56, bits.Length);
        // The 56 bits are the 32-bit TLV header plus 24 body bits, so an event type written wider
        // than 16 bits would fail the length check.
        Assert.Equal(EventTypeEnum.AntennaEvent, parsed.EventType);
        Assert.True(parsed.NotificationState);
    }
}
