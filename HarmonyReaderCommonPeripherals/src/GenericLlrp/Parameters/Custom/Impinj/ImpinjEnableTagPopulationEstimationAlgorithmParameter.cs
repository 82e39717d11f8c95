/*
 * Maps a tag population estimation mode enum to and from a custom LLRP parameter. The constructor
 * reads the mode after the base fields, and GetParameterValue appends the base fields and then the
 * mode, which is the last value it writes.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjEnableTagPopulationEstimationAlgorithmParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.EnableTagPopulationEstimationAlgorithm;

    public Enums.Custom.Impinj.ImpinjTagPopulationEstimationModeEnum TagPopulationEstimationMode { get; set; }

    public ImpinjEnableTagPopulationEstimationAlgorithmParameter() { }

    public ImpinjEnableTagPopulationEstimationAlgorithmParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        // Reads from the position the base constructor left in Cursor, with the width chosen for
        // this enum type.
        TagPopulationEstimationMode = parameterValue.ToObject<Enums.Custom.Impinj.ImpinjTagPopulationEstimationModeEnum>(ref Cursor);
    }

    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        parameterValueList.AppendObject(TagPopulationEstimationMode);
        return parameterValueList;
    }
}
