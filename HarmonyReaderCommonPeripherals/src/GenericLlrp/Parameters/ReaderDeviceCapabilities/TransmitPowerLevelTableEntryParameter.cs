using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;

// 16.2.4.1.2.2 Transmit Power Level Table Entry
// This parameter contains the value of a transmit power in the table. This parameter has the following
// format: Parameter Type; Length; Index; TransmitPowerValue
public class TransmitPowerLevelTableEntryParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.TransmitPowerLevelTableEntry;
    
    public ushort Index { get; private set; }
    
    public ushort TransmitPowerValue { get; private set; }

    /// <summary>
    /// Two unsigned 16-bit fields, Index then TransmitPowerValue; this class only reads them.
    /// </summary>
    public TransmitPowerLevelTableEntryParameter(LlrpListBool parameterValue)
    {
        Index = parameterValue.ToObject<ushort>(ref Cursor);
        TransmitPowerValue = parameterValue.ToObject<ushort>(ref Cursor);
    }
}
