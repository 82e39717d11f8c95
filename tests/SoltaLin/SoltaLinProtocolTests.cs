/*
 * Checks the SoltaLin module protocol in memory. Commands serialize into frames with a header
 * checksum and a CRC, and raw bytes queued on a channel are read back by
 * SoltaLinMessage.ParseFromChannel into typed responses or notifications. Test frames come from
 * SoltaLinNurDevice.Frame and go through the Parse helper, which can take optional RFID settings
 * that shape how inventory tags are decoded.
 */
using System.Text;
using System.Threading.Channels;
using Devices.SoltaLin;
using HarmonyCommon.Models.Settings;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Commands;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Notifications;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses;
using HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

namespace Harmony.Tests.SoltaLin;

/// <summary>
/// The module protocol's framing, CRC and frame reader, and the command rules the driver rests on.
/// </summary>
public class SoltaLinProtocolTests
{
    /// <summary>
    /// Queues every byte on an unbounded channel before parsing starts, so TryWrite cannot fail
    /// here and the reader has the whole input available; the writer is never completed.
    /// </summary>
    private static Task<SoltaLinMessage?> Parse(byte[] bytes, SettingsRfid? settingsRfid = null)
    {
        var channel = Channel.CreateUnbounded<byte>();
        foreach (var b in bytes) channel.Writer.TryWrite(b);
        return SoltaLinMessage.ParseFromChannel(channel.Reader, settingsRfid, CancellationToken.None);
    }

    [Fact]
    public void FrameHasHeaderChecksumAndCcittCrc()
    {
        // The ASCII digits 1 to 9 are the usual CRC check input.
        Assert.Equal(0x29B1, SoltaLinMessage.Crc16(Encoding.ASCII.GetBytes("123456789")));

        var crc = BitConverter.GetBytes(SoltaLinMessage.Crc16([0x01]));
        // The expected ping is 0xA5, then length 3 for the command byte plus two CRC bytes, then
        // three zeros. Next comes 0xFF XORed with the header bytes, where the zeros drop out, then
        // command 0x01, and finally the CRC of the command alone in BitConverter byte order.
        Assert.Equal([0xA5, 3, 0, 0, 0, 0xFF ^ 0xA5 ^ 3, 0x01, crc[0], crc[1]], new SoltaLinCommandPing().Serialize());
    }

    [Fact]
    public async Task ReaderSkipsNoiseAndBadHeadersAndDispatchesByCommand()
    {
        var badHeader = SoltaLinNurDevice.Frame(0x01, 0, "OK"u8.ToArray(), false);
        // Index 5 is the header checksum, so flipping one bit there spoils this first frame while
        // the copy after it stays intact.
        badHeader[5] ^= 1;
        byte[] bytes = [0x00, 0x42, .. badHeader, .. SoltaLinNurDevice.Frame(0x01, 0, "OK"u8.ToArray(), false)];

        var ping = Assert.IsType<SoltaLinResponsePing>(await Parse(bytes));
        Assert.True(ping.IsOk);
    }

    [Theory]
    [InlineData(0x01, 0, true)] // CRC damaged
    [InlineData(0x05, 0, false)] // no message class for the command
    [InlineData(0x34, 5, false)] // write command error with an unknown code: the constructor throws
    public async Task UnreadableFramesGiveNull(byte command, byte status, bool damageCrc)
    {
        var frame = SoltaLinNurDevice.Frame(command, status, [0x42, 0x4B], false);
        // Flipping the last byte corrupts the trailing CRC while the header stays valid.
        if (damageCrc) frame[^1] ^= 0xFF;

        Assert.Null(await Parse(frame));
    }

    [Fact]
    public async Task InventoryNotificationCarriesTagsWithReadData()
    {
        // stopped 0, rounds, collisions, Q; entry: rssi -60, scaled, timestamp, 866.3 MHz, data
        // length 2, PC, channel, antenna 1 (0-based), 2-byte EPC, TID word.
        byte[] entry = [0xC4, 70, 0, 0, .. BitConverter.GetBytes(866300u), 2, 0x00, 0x08, 0, 1, 0xAB, 0xCD, 0xE2, 0x80];
        byte[] data = [0, 1, 0, 0, 4, (byte)entry.Length, .. entry];
        // Reading one TID word from word 0 makes the last two entry bytes, E2 80, the TID, which
        // leaves AB CD as the two-byte EPC.
        var settings = new SettingsRfid { IncludeTidMemory = new SettingsRfidIncludeMemory { WordPointer = 0, WordCount = 1 } };

        var inventory = Assert.IsType<SoltaLinNotificationInventory>(
            await Parse(SoltaLinNurDevice.Frame(0x82, 0, data, true), settings));

        var tag = inventory.Observations.Single();
        // 0xC4 as a signed byte is 196 - 256 = -60, 866300 divided by 1000 gives 866.3, and
        // 0-based antenna 1 is reported as 2.
        Assert.Equal(("ABCD", 2, -60m, 866.3m, "E280"),
            (tag.Epc.Hexadecimal, tag.Antenna, tag.Rssi, tag.Frequency, tag.Tid.Hexadecimal));
    }

    [Fact]
    public void WriteSendsThePasswordLittleEndianAndBeepChecksItsRange()
    {
        var write = new SoltaLinCommandWrite
        {
            AccessPassword = [0x12, 0x34, 0x56, 0x78], MemoryBank = MemoryBank.User, DataToWrite = [0xAA, 0xBB],
        }.Serialize();
        // The slice drops the six header bytes, the command byte and the two CRC bytes, and the
        // password 0x12345678 appears reversed as 78 56 34 12.
        Assert.Equal([1, 0x78, 0x56, 0x34, 0x12, 8, 3, 0, 0, 0, 0, 1, 0xAA, 0xBB], write[7..^2]);

        Assert.Throws<SoltaLinException>(() => new SoltaLinCommandBeep { FrequencyInHz = 2000, DurationInMs = 100, DutyCycle = 50 }.Serialize());
    }

    [Fact]
    public void SetupWriteSendsItsRegionAndAnnouncesTheAntennaMaskOnlyWithAntennas()
    {
        // An empty Antennas list leaves the antenna-mask flag unset, so only the region and
        // selected-antenna fields follow.
        var setup = new SoltaLinCommandLoadReadSetup
        {
            ReadWrite = ReadWriteEnum.Write, Region = SoltaLinRegionEnum.Japan500Mw, Antennas = [],
        }.Serialize();

        // Flags Region|SelectedAntenna, then region 7 and selected antenna 0xFF.
        Assert.Equal([0x10, 0x08, 0, 0, 7, 0xFF], setup[7..^2]);
    }
}
