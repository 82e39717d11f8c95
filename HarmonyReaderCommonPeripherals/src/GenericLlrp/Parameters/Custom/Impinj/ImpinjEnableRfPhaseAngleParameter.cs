/*
 * Represents an RF phase angle mode enum as a custom LLRP parameter. Decoding reads the mode after
 * the base fields, and encoding appends the base fields, the mode and then the trailing custom
 * parameter list.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjEnableRfPhaseAngleParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.EnableRfPhaseAngle;

    public Enums.Custom.Impinj.ImpinjRfPhaseAngleModeEnum RfPhaseAngleMode { get; set; }

    public ImpinjEnableRfPhaseAngleParameter() { }

    public ImpinjEnableRfPhaseAngleParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        // Reads from Cursor by reference, leaving it just past the mode.
        RfPhaseAngleMode = parameterValue.ToObject<Enums.Custom.Impinj.ImpinjRfPhaseAngleModeEnum>(ref Cursor);
    }

    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        parameterValueList.AppendObject(RfPhaseAngleMode);
        parameterValueList.AppendObject(ImpinjCustomParameterList);
        return parameterValueList;
    }
}
