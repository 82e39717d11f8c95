using System;
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Connected antennas; data: u32 little-endian mask, bit n-1 for port n.
/// </summary>
public class KathreinResponseGetAntennaList : KathreinMessage
{
    public KathreinResponseGetAntennaList(ResultFlagEnum resultFlag, List<byte> data) : base(resultFlag)
    {
        AntennaMask = BitConverter.ToUInt32(data.ToArray(), 0);
    }

    public uint AntennaMask { get; }
}
