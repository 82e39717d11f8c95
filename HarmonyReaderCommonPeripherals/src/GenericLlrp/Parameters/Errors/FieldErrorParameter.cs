using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;

/// <summary>
/// 13.2.1.3.1 Field Error
/// <see href="https://www.gs1.org/standards/rfid/llrp/1-0-1/">GS1 Link</see>
/// </summary>
public class FieldErrorParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.FieldError;

    /// <summary>
    /// 13.2.1.3.1.1
    /// Number of the field that caused an error within the
    /// parameter (e.g., the field with value out of
    /// range), where the first field is number ‘1’.
    /// </summary>
    public ushort FieldNum { get; set; }

    /// <summary>
    /// 13.2.1.3.1.2
    /// Error code which indicates the reason why the field
    /// value is unacceptable.
    /// </summary>
    public StatusCodeEnum ErrorCode { get; set; }

    /// <summary>
    /// FieldNum is one-based, so 1 refers to the first field.
    /// </summary>
    public FieldErrorParameter(LlrpListBool parameterValue)
    {
        FieldNum = parameterValue.ToObject<ushort>(ref Cursor);
        ErrorCode = parameterValue.ToObject<StatusCodeEnum>(ref Cursor);
    }
}
