using System.Collections.Generic;
using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

/// <summary>
/// Represents An Impinj implementation defined parameter.
/// </summary>
public class ImpinjCustomParameter: CustomParameter
{
    /// <summary>
    /// Gets or sets the VendorIdentifier: Impinj (25882)
    /// </summary>
    public override VendorIdentifierEnum VendorIdentifier => VendorIdentifierEnum.Impinj;

    /// <summary>
    /// Gets the Impinj parameter subtype
    /// </summary>
    public virtual ImpinjCustomParameterSubtypeEnum ParameterSubtype { get; }

    /// <summary>
    /// Gets or sets embedded Impinj custom parameter definition
    /// </summary>
    public List<ImpinjCustomParameter> ImpinjCustomParameterList { get; set; }

    /// <inheritdoc/>
    public ImpinjCustomParameter()
    {
    }
        
    /// <summary>
    /// Initializes a new instance of the <see cref="ImpinjCustomParameter" /> class.
    /// </summary>
    /// <param name="parameterValue">Parameter value.</param>
    public ImpinjCustomParameter(LlrpListBool parameterValue) : base(parameterValue)
    {
        // The subtype is read straight after the generic custom header and advances Cursor, so
        // derived constructors continue from there.
        ParameterSubtype = parameterValue.ToObject<ImpinjCustomParameterSubtypeEnum>(ref Cursor);
    }

    /// <inheritdoc/>
    internal override LlrpListBool GetParameterValue()
    {
        LlrpListBool rslt = new LlrpListBool();
        
        // The generic custom header is written before the subtype. Derived classes append their
        // fields after this.
        rslt.AddRange(base.GetParameterValue());
        rslt.AppendObject(ParameterSubtype);

        return rslt;
    }
}
