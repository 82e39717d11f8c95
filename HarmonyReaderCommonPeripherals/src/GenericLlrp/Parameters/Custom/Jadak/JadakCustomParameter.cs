/*
 * Base for Jadak vendor parameters: after CustomParameter handles the common header, it reads and
 * writes the Jadak subtype field, and subclasses continue reading from the same Cursor.
 */
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Jadak;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Jadak;

public class JadakCustomParameter : CustomParameter
{
    public override VendorIdentifierEnum VendorIdentifier
    {
        get => VendorIdentifierEnum.Jadak;
    }
    
    /// <summary>
    /// A subclass that overrides this getter returns its own constant, so for that subclass the
    /// value the constructor stored is hidden.
    /// </summary>
    public virtual JadakParameterSubtypeEnum ParameterSubtype { get; }

    public JadakCustomParameter() { }

    /// <summary>
    /// Assumes VendorIdentifier has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public JadakCustomParameter(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        ParameterSubtype = parameterValue.ToObject<JadakParameterSubtypeEnum>(ref Cursor);
    }

    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AddRange(base.GetParameterValue());

        parameterValue.AppendObject(ParameterSubtype);

        return parameterValue;
    }
}
