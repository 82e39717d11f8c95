using System;
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Chainway.Messages.Command;

/// <summary>
/// Sets the transmit power (0x10); data: the power in hundredths of a dBm as u16 big-endian, so
/// 25 dBm gives 09 C4.
/// </summary>
public class ChainwaySetTransmitPowerCommandMessage : ChainwayCommandMessage
{
    private readonly decimal powerInDbm;

    public ChainwaySetTransmitPowerCommandMessage(decimal powerInDbm)
    {
        this.powerInDbm = powerInDbm;
    }

    protected override byte Command => 0x10;

    protected override List<byte> Data
    {
        get
        {
            var power = (ushort)Math.Round(powerInDbm * 100);
            return new List<byte> { (byte)(power >> 8), (byte)power };
        }
    }
}
