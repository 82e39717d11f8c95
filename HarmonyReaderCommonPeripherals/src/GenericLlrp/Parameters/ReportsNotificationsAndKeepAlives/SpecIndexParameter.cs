namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

using Enums;

using DataTypes;

/// <summary>
/// 16.1.1.10 SpecIndex TV Parameter
/// </summary>
public class SpecIndexParameter : TvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.SpecIndex;

    public ushort SpecIndex { get; private set; }

    //constructor to use when reading datatype
    public SpecIndexParameter(LlrpListBool parameterValue, ref int cursor)
    {
        this.SpecIndex = parameterValue.ToUshort(ref cursor)!;
    }
}
