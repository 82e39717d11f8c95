/*
 * Reads which air protocols a single antenna supports: an antenna ID, a 16-bit count, then that
 * many one-byte protocol IDs cast to AirProtocolEnum. It can only be parsed, because
 * GetParameterValue throws NotSupportedException.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;

// 16.2.4.1.1.4 Per Antenna Air Protocol
public class PerAntennaAirProtocolParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.PerAntennaAirProtocol;

    public ushort AntennaId { get; private set; }

    public List<AirProtocolEnum> AirProtocols { get; private set; }
    
    public PerAntennaAirProtocolParameter(LlrpListBool parameterValue)
    {
        AntennaId = parameterValue.ToObject<ushort>(ref Cursor);
        var lengthOfSupportedProtocols = parameterValue.ToObject<ushort>(ref Cursor);
        // With a count of zero the list is never created, so AirProtocols stays null rather than
        // empty.
        if (lengthOfSupportedProtocols > 0)
        {
            AirProtocols = new List<AirProtocolEnum>();
            for (var protocolCount = 0; protocolCount < lengthOfSupportedProtocols; protocolCount++)
            {
                // A byte value with no matching enum member is still cast and stored as it is.
                var supportedAirProtocol = (AirProtocolEnum)parameterValue.ToObject<byte>(ref Cursor);
                AirProtocols.Add(supportedAirProtocol);
            }
        }
    }
    
    internal override LlrpListBool GetParameterValue() => throw new NotSupportedException();
}
