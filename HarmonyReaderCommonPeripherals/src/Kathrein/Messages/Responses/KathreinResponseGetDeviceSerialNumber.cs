/*
 * Reads the reader's serial number out of a reply's data.
 */
using System;
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Responses;

/// <summary>
/// Serial number; data: u32 little-endian.
/// </summary>
public class KathreinResponseGetDeviceSerialNumber : KathreinMessage
{
    public KathreinResponseGetDeviceSerialNumber(ResultFlagEnum resultFlag, List<byte> data) : base(resultFlag)
    {
        // Takes the first four data bytes; with fewer, this throws and Parse returns null.
        DeviceSerialNumber = BitConverter.ToUInt32(data.ToArray(), 0);
    }

    public uint DeviceSerialNumber { get; }
}
