using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.AirProtocol.C1G2;

/// <summary>
/// The result parameter used to report the results of a C1G2Kill operation
/// </summary>
public class C1G2KillOpSpecResultParameter : OpSpecResultParameter
{
    /// <inheritdoc cref="LlrpParameter.ParameterType"/>
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.C1G2KillOpSpecResult;

    /// <inheritdoc/>
    public ushort OpSpecId { get; set; }

    /// <summary>
    /// Result of the kill operation
    /// </summary>
    public C1G2KillOpSpecResultEnum Result { get; set; }

    /// <summary>
    /// Deserializing constructor
    /// </summary>
    /// <param name="parameterValue"></param>
    public C1G2KillOpSpecResultParameter(LlrpListBool parameterValue)
    {
        // Result is read before OpSpecId; swapping these two reads would misread both fields.
        Result = parameterValue.ToObject<C1G2KillOpSpecResultEnum>(ref Cursor);
        OpSpecId = parameterValue.ToObject<ushort>(ref Cursor);
    }
}
