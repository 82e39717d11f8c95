using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;

// 16.2.4.1.1.1 Receive Sensitivity Table Entry
public class ReceiveSensitivityTableEntryParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.ReceiveSensitivityTableEntry;
    
    // ReceiveSensitivityIndex value for this entry.
    public ushort Index { get; private set; }
    
    // Receive power measured on the input port of an RFID reader in dBm. The
    // AbsoluteReceiveSensitivityValue parameter represents the minimum sensitivity possible
    // for any tag during all inventory rounds initiated by LLRP commands that involve the
    // transmission of a command by readers antennae (i.e. not during an RF Survey).
    // AbsoluteReceiveSensitivityValue is defined in dBm represented as an integer value from –
    // 32768 to +32767. If the AbsoluteReceiveSensitivityValue is -85 dBm the integer value
    // placed in the LLRP ReceiveSensitivityTableEntry parameter would be –8500.
    public short ReceiveSensitivityValue { get; private set; }
    
    /// <summary>
    /// The index is read as an unsigned and the value as a signed 16-bit value, so -8500 on the
    /// wire reads as -8500.
    /// </summary>
    public ReceiveSensitivityTableEntryParameter(LlrpListBool parameterValue)
    {
        Index = parameterValue.ToObject<ushort>(ref Cursor);
        ReceiveSensitivityValue = parameterValue.ToObject<short>(ref Cursor);
    }
    
    internal override LlrpListBool GetParameterValue() => throw new NotSupportedException();
}
