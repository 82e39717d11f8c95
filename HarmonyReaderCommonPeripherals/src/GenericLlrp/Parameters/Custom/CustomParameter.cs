using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom;

/// <summary>
/// 16.3.1.2 Custom
/// <see href="https://www.gs1.org/standards/rfid/llrp/1-0-1/">GS1 Link</see>
/// </summary>
public class CustomParameter : TlvParameter
{
    /// <summary>
    /// 16.3.1.2.1
    /// An IANA assigned 32-bit unsigned integer Private
    /// Enterprise Number (PEN). When nested within other
    /// parameters, the preceding Custom parameter indicates
    /// the value of VendorIdentifier which applies to all
    /// Custom parameters within the same parameter where
    /// Custom has been used.
    /// </summary>
    public virtual VendorIdentifierEnum VendorIdentifier { get; }

    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.Custom;

    public CustomParameter() { }
    
    /// <summary>
    /// VendorIdentifier is read as a raw 32-bit value and cast to the enum without a range check.
    /// </summary>
    public CustomParameter(LlrpListBool parameterValue)
    {
        VendorIdentifier = (VendorIdentifierEnum)parameterValue.ToUint(ref Cursor);
    }
    
    /// <summary>
    /// The parameterless constructor leaves VendorIdentifier at the enum default unless a subclass
    /// overrides it, and that value is what gets encoded.
    /// </summary>
    internal override LlrpListBool GetParameterValue()
    {
        var parameters = new LlrpListBool();
        parameters.AppendObject(VendorIdentifier);
        return parameters;
    }
}
