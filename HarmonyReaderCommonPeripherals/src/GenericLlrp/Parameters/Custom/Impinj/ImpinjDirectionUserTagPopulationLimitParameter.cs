/*
 * Encodes and decodes a custom LLRP parameter carrying one 16-bit tag population limit. It is
 * written after the base fields and before the base's trailing custom parameter list, and it is
 * read back from the same position.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Custom.Impinj;

public class ImpinjDirectionUserTagPopulationLimitParameter : ImpinjCustomParameter
{
    public override Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum ParameterSubtype => Enums.Custom.Impinj.ImpinjCustomParameterSubtypeEnum.DirectionUserTagPopulationLimit;

    public ushort UserTagPopulationLimit { get; set; }

    public ImpinjDirectionUserTagPopulationLimitParameter() { }
    
    public ImpinjDirectionUserTagPopulationLimitParameter(DataTypes.LlrpListBool parameterValue) : base(parameterValue)
    {
        // Reads 16 bits starting where the base constructor left Cursor.
        UserTagPopulationLimit = parameterValue.ToObject<ushort>(ref Cursor);
    }

    internal override DataTypes.LlrpListBool GetParameterValue()
    {
        DataTypes.LlrpListBool parameterValueList = new DataTypes.LlrpListBool();
        parameterValueList.AddRange(base.GetParameterValue());
        parameterValueList.AppendObject(UserTagPopulationLimit);
        parameterValueList.AppendObject(ImpinjCustomParameterList);
        return parameterValueList;

    }
}
