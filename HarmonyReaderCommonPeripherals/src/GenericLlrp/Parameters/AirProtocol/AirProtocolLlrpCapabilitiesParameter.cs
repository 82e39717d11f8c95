using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using Human = HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Configuration.HumanReadableParameter;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol;

/// <summary>
/// Parameter name: Air protocol LLRP (Low Level Reader Protocol) Capabilities
/// Parameter subtype: N/A
/// Reference: LLRP 1.1 Specification section 15.2.5
/// </summary>
public abstract class AirProtocolLlrpCapabilitiesParameter : TlvParameter
{
    /// <summary>
    /// Abstract base with no fields of its own; subclasses supply the type and the encoding.
    /// </summary>
    protected AirProtocolLlrpCapabilitiesParameter()
    {
    }
}
