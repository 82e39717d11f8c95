using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using Human = HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration.HumanReadableParameter;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol;

/// <summary>
/// Parameter name: OpSpec Result Parameter
/// Parameter subtype: N/A
/// Reference: LLRP 1.1 Specification section 17.1.6
/// </summary>
public abstract class OpSpecResultParameter : TlvParameter
{
    /// <summary>
    /// Abstract base; subclasses define the type and the encoding.
    /// </summary>
    protected OpSpecResultParameter()
    {
    }
}
