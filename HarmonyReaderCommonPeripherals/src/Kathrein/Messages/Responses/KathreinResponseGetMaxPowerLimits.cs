using System;
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Highest power of the asked port; data: tenths of a dBm as i16 little-endian (300 = 30.0 dBm).
/// </summary>
public class KathreinResponseGetMaxPowerLimits : KathreinMessage
{
    public KathreinResponseGetMaxPowerLimits(ResultFlagEnum resultFlag, List<byte> data) : base(resultFlag)
    {
        MaximumPowerAtAntennaPort = BitConverter.ToInt16(data.ToArray(), 0) / 10.0;
    }

    public double MaximumPowerAtAntennaPort { get; }
}
