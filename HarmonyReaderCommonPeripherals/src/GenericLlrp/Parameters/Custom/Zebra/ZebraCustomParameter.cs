using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Zebra;

/// <summary>
/// Base for Zebra custom parameters; adds a 32-bit subtype after the vendor header written by
/// CustomParameter.
/// </summary>
public class ZebraCustomParameter : CustomParameter
{
    public override VendorIdentifierEnum VendorIdentifier
    {
        get => VendorIdentifierEnum.Zebra;
    }

    public virtual ZebraCustomParameterSubtypeEnum ParameterSubtype { get; }

    public ZebraCustomParameter() { }

    /// <summary>
    /// Assumes that the VendorIdentifier has already been read.
    /// </summary>
    /// <param name="parameterValue"></param>
    public ZebraCustomParameter(LlrpListBool parameterValue)
        : base(parameterValue)
    {
        // Subtype is read as a 32-bit unsigned value and must come right after the vendor
        // identifier.
        ParameterSubtype = (ZebraCustomParameterSubtypeEnum)parameterValue.ToUint(ref Cursor);
    }

    /// <summary>
    /// Converts the ZebraCustomParameter type data into
    /// a bool[] literal form that can be used to generate
    /// a full list of LLRP Message bytes.
    ///
    /// Assumes that the reserved bits for VendorId
    /// has already been read.
    /// </summary>
    internal override LlrpListBool GetParameterValue()
    {
        var parameterValue = new LlrpListBool();
        parameterValue.AddRange(base.GetParameterValue());

        // Derived classes append their fields after this, so the subtype always precedes
        // vendor-specific data.
        parameterValue.AppendObject(ParameterSubtype);

        return parameterValue;
    }
}
