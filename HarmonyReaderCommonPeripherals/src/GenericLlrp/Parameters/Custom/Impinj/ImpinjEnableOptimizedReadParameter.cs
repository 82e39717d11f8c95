/*
 * Carries an optimized-read mode enum as a custom LLRP parameter. It is read right after the base
 * fields and written back in the same place, followed by the base's trailing custom parameter
 * list.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjEnableOptimizedReadParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.EnableOptimizedRead;

    public Enums.Custom.Impinj.ImpinjOptimizedReadModeEnum OptimizedReadMode { get; set; }

    public ImpinjEnableOptimizedReadParameter() { }

    public ImpinjEnableOptimizedReadParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        // Advances the shared Cursor past the mode so any later read continues after it.
        OptimizedReadMode = parameterValue.ToObject<Enums.Custom.Impinj.ImpinjOptimizedReadModeEnum>(ref Cursor);
    }

    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        parameterValueList.AppendObject(OptimizedReadMode);
        parameterValueList.AppendObject(ImpinjCustomParameterList);
        return parameterValueList;
    }
}
