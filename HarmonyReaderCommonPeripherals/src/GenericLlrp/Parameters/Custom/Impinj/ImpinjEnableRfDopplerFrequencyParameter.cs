/*
 * Serializes a single RF Doppler frequency mode enum as a custom LLRP parameter. The mode is read
 * at the cursor left by the base constructor and written back after the base fields, ahead of the
 * base's trailing custom parameter list.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjEnableRfDopplerFrequencyParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.EnableRfDopplerFrequency;

    public Enums.Custom.Impinj.ImpinjRfDopplerFrequencyModeEnum RfDopplerFrequencyMode { get; set; }

    public ImpinjEnableRfDopplerFrequencyParameter() { }

    public ImpinjEnableRfDopplerFrequencyParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        // The enum is read with the same type used when appending it, so both sides use one width.
        RfDopplerFrequencyMode = parameterValue.ToObject<Enums.Custom.Impinj.ImpinjRfDopplerFrequencyModeEnum>(ref Cursor);
    }
    
    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        parameterValueList.AppendObject(RfDopplerFrequencyMode);
        parameterValueList.AppendObject(ImpinjCustomParameterList);
        return parameterValueList;
    }
}
