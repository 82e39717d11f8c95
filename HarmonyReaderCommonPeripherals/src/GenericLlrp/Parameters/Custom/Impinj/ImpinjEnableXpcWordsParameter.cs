/*
 * Carries an XPC words mode enum as a custom LLRP parameter. Decoding reads the mode after the
 * base fields, and encoding appends the base fields followed only by the mode.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjEnableXpcWordsParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.EnableXpcWords;

    public Enums.Custom.Impinj.ImpinjXpcWordsModeEnum XpcWordsMode { get; set; }

    public ImpinjEnableXpcWordsParameter() { }

    public ImpinjEnableXpcWordsParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        // The mode is read at the cursor set by the base constructor.
        XpcWordsMode = parameterValue.ToObject<Enums.Custom.Impinj.ImpinjXpcWordsModeEnum>(ref Cursor);
    }

    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        parameterValueList.AppendObject(XpcWordsMode);
        return parameterValueList;
    }
}
