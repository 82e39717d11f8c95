/*
 * Jadak parameter that carries one protocol identifier, read right after the Jadak subtype.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Jadak;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Jadak;

public class JadakCustomProtocolIdParameter : JadakCustomParameter
{
    /// <summary>
    /// Always reports CustomProtocolId, whatever subtype value the base constructor parsed from the
    /// bits.
    /// </summary>
    public override JadakParameterSubtypeEnum ParameterSubtype 
    {
        get => JadakParameterSubtypeEnum.CustomProtocolId;
    }

    public JadakCustomProtocolEnum CustomProtocolEnumId { get; set; }

    /// <summary>
    /// Assumes that VendorIdentifier has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public JadakCustomProtocolIdParameter(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        // Cursor already sits past the vendor header and the subtype, because the base
        // constructors run first.
        CustomProtocolEnumId = parameterValue.ToObject<JadakCustomProtocolEnum>(ref Cursor);
    }
}
