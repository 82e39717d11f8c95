using System;
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Chainway.Messages.Answer;

/// <summary>
/// One tag of the continuous inventory: PC u16 big-endian, the EPC (as many words as bits 15-11 of
/// the PC give), the RSSI in tenths of a dBm as i16 big-endian and the antenna (1-based).
/// </summary>
public class ChainwayStartContinuousTagInventoryAnswerMessage : ChainwayAnswerMessage
{
    public ushort Pc { get; }
    public string Epc { get; }
    public decimal Rssi { get; }
    public int Antenna { get; }

    public ChainwayStartContinuousTagInventoryAnswerMessage(List<byte> bytes) : base(bytes)
    {
        Pc = (ushort)(bytes[0] << 8 | bytes[1]);
        var epcLength = (Pc >> 11) * 2;
        Epc = Convert.ToHexString(bytes.GetRange(2, epcLength).ToArray());
        Rssi = (short)(bytes[2 + epcLength] << 8 | bytes[3 + epcLength]) / 10m;
        Antenna = bytes[4 + epcLength];
    }
}
