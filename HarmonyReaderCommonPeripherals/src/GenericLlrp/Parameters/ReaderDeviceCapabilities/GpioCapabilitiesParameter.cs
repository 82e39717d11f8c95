/*
 * Reads how many general-purpose inputs and outputs a reader reports; it can be parsed but not
 * serialized, since GetParameterValue throws.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReaderDeviceCapabilities;

// 16.2.4.1.1.2 GPIO Capabilities
public class GpioCapabilitiesParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.GpioCapabilities;
    
    public ushort NumGpis { get; private set; }
    
    public ushort NumGpos { get; private set; }
    
    public GpioCapabilitiesParameter(LlrpListBool parameterValue)
    {
        // Inputs are read before outputs, and each read advances the shared Cursor past its field.
        NumGpis = parameterValue.ToObject<ushort>(ref Cursor);
        NumGpos = parameterValue.ToObject<ushort>(ref Cursor);
    }

    internal override LlrpListBool GetParameterValue() => throw new NotSupportedException();
}
