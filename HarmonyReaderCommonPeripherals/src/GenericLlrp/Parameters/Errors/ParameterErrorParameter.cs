using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;

/// <summary>
/// 13.2.1.3.2 Parameter Error
/// <see href="https://www.gs1.org/standards/rfid/llrp/1-0-1/">GS1 Link</see>
/// </summary>
public class ParameterErrorParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.ParameterError;

    /// <summary>
    /// 13.2.1.3.2.1
    /// Any valid LLRP parameter type as defined in TABLE
    /// 14-20: Parameter Types
    /// </summary>
    public ParameterTypeEnum ParameterTypeInError { get; private set; }

    /// <summary>
    /// 13.2.1.3.2.2
    /// Error code which indicates the reason why the
    /// parameter (or one of its fields) is unacceptable.
    /// </summary>
    public StatusCodeEnum ErrorCode { get; private set; }

    /// <summary>
    /// 13.2.1.3.2.3 [0..1]
    /// First field error in this parameter or first subparameter
    /// error in this parameter
    /// </summary>
    public FieldErrorParameter FieldError { get; private set; }

    /// <summary>
    /// 13.2.1.3.2.4- [0..1]
    /// First subparameter error in this parameter.
    /// <see href="https://www.gs1.org/standards/rfid/llrp/1-0-1/">GS1 Link</see>
    /// </summary>
    public ParameterErrorParameter ParameterError { get; private set; }

    /// <summary>
    /// Reads the failing type and the error code, then nested errors, which may themselves hold
    /// further ParameterErrorParameter instances.
    /// </summary>
    public ParameterErrorParameter(LlrpListBool parameterValue)
    {
        ParameterTypeInError = parameterValue.ToObject<ParameterTypeEnum>(ref Cursor);
        ErrorCode = parameterValue.ToObject<StatusCodeEnum>(ref Cursor);

        // Parsing recurses through nested parameter errors, so the nesting depth follows the
        // input.
        var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
        FieldError = (FieldErrorParameter)parameters!.FirstOrDefault(p => p is FieldErrorParameter);
        ParameterError = (ParameterErrorParameter)parameters!.FirstOrDefault(p => p is ParameterErrorParameter);
    }
}
