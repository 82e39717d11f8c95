/*
 * Reads, for one antenna, the minimum and maximum ReceiveSensitivityIndex values it accepts, as
 * three consecutive 16-bit fields; it is parse-only, since GetParameterValue throws
 * NotSupportedException.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;

// 16.2.4.1.1.3 Per Antenna Receive Sensitivity Range
public class PerAntennaReceiveSensitivityRangeParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.PerAntennaReceiveSensitivityRange;
    
    public ushort AntennaId { get; private set; }
    
    public ushort ReceiveSensitivityIndexMin { get; private set; }
    
    public ushort ReceiveSensitivityIndexMax { get; private set; }
    
    public PerAntennaReceiveSensitivityRangeParameter(LlrpListBool parameterValue)
    {
        // The order antenna, minimum, maximum must match the wire layout, because each read
        // advances the shared Cursor past its field.
        AntennaId = parameterValue.ToObject<ushort>(ref Cursor);
        ReceiveSensitivityIndexMin = parameterValue.ToObject<ushort>(ref Cursor);
        ReceiveSensitivityIndexMax = parameterValue.ToObject<ushort>(ref Cursor);
    }
    
    internal override LlrpListBool GetParameterValue() => throw new NotSupportedException();
}
