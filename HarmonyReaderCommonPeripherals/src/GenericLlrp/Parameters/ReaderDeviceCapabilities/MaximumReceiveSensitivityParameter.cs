using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;

// 16.2.4.1.3 Maximum Receive Sensitivity
public class MaximumReceiveSensitivityParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.MaximumReceiveSensitivity;
    
    // Signed input power measured on the input port of an RFID reader. The
    // MaximumSensitivityValue parameter represents the maximum sensitivity possible for
    // any tag during all inventory rounds initiated by LLRP commands that involve the
    // transmission of a command by readers antennae (i.e. not during an RF
    // Survey). MaximumSensitivityValue is defined in dBm represented as an integer value
    // from –32768 to +32767 and is multiplied by 100 compared to the original value. For
    // example, -85 dBm would be represented as -8,500 in the LLRP message communicating
    // the maximum receive sensitivity of the reader.
    public short MaximumSensitivityValue { get; private set; }
    
    /// <summary>
    /// Read as a signed 16-bit value in hundredths of a dBm; for example, -8500 means -85.00 dBm.
    /// </summary>
    public MaximumReceiveSensitivityParameter(LlrpListBool parameterValue)
    {
        MaximumSensitivityValue = parameterValue.ToObject<short>(ref Cursor);
    }
    
    internal override LlrpListBool GetParameterValue() => throw new NotSupportedException();
}
