using System;
using System.Collections.Generic;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages.Commands;

/// <summary>
/// Sets the power of an antenna port; data: the port as one byte and the power in tenths of a dBm as i16 little-endian (20.5 dBm gives CD 00).
/// </summary>
public class KathreinCommandSetPortPower : KathreinMessage
{
    private readonly int port;
    private readonly decimal powerInDbm;

    public KathreinCommandSetPortPower(int port, decimal powerInDbm)
    {
        this.port = port;
        this.powerInDbm = powerInDbm;
    }

    protected override CommandEnum Command => CommandEnum.CommandSetPortPower;

    protected override List<byte> Parameters
    {
        get
        {
            var parameters = new List<byte> { (byte)port };
            parameters.AddRange(BitConverter.GetBytes((short)Math.Round(powerInDbm * 10)));
            return parameters;
        }
    }
}
