namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

using Enums;

using DataTypes;

/// <summary>
/// 16.1.1.3 ROSpecID TV Parameter
/// </summary>
public class RoSpecIdParameter : TvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.RoSpecId;

    public uint RoSpecId { get; private set; }

    //constructor to use when reading datatype
    public RoSpecIdParameter(LlrpListBool parameterValue, ref int cursor)
    {
        this.RoSpecId = parameterValue.ToUint(ref cursor)!;
    }
}
