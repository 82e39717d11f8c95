namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.ReportsNotificationsAndKeepAlives;

using Enums;

using DataTypes;

/// <summary>
/// 16.1.1.22 TagSeenCount TV Parameter
/// </summary>
public class TagSeenCountParameter : TvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.TagSeenCount;

    public ushort TagCount { get; private set; }

    //constructor to use when reading datatype
    public TagSeenCountParameter(LlrpListBool parameterValue, ref int cursor)
    {
        this.TagCount = parameterValue.ToUshort(ref cursor)!;
    }
}
