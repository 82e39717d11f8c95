using System;
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// One tag of the continuous inventory, with every extended field (MaskAll), little-endian: antenna port, RSSI raw, timestamp u64 in ms since 1970 (UTC), PC u16, frequency u32 in kHz, phase u16, RSSI i16 in tenths of a dBm, EPC length and EPC.
/// </summary>
public class KathreinResponseAsyncGetEpcsRaw : KathreinMessage
{
    public KathreinResponseAsyncGetEpcsRaw(ResultFlagEnum resultFlag, List<byte> data) : base(resultFlag)
    {
        var bytes = data.ToArray();
        AntennaPort = bytes[0];
        Timestamp = DateTime.UnixEpoch.AddMilliseconds(BitConverter.ToUInt64(bytes, 2));
        PcWord = BitConverter.ToUInt16(bytes, 10);
        Frequency = BitConverter.ToUInt32(bytes, 12) / 1000m;
        RssiDbm = BitConverter.ToInt16(bytes, 18) / 10m;
        Epc = Convert.ToHexString(bytes, 21, bytes[20]);
    }

    public string Epc { get; }
    public ushort PcWord { get; }
    public decimal RssiDbm { get; }
    public int AntennaPort { get; }
    public decimal Frequency { get; }
    public DateTime Timestamp { get; }
}
