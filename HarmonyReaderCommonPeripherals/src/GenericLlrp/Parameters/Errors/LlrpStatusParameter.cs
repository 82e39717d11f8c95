using HarmonyReaderCommon.Peripherals.GenericLlrp.DataTypes;
using HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Parameters.Errors;

/// <summary>
/// 13.2.1.3 LLRPStatus
/// <see href="https://www.gs1.org/standards/rfid/llrp/1-0-1/">GS1 Link</see>
/// </summary>
public class LlrpStatusParameter : TlvParameter
{
    public override ParameterTypeEnum ParameterType => ParameterTypeEnum.LlrpStatus;

    /// <summary>
    /// Gets the status code.
    /// </summary>
    /// <value>The status code.</value>
    public StatusCodeEnum StatusCode { get; private set; }

    /// <summary>
    /// Gets the field error parameter. Can be null.
    /// </summary>
    /// <value>The field error.</value>
    public FieldErrorParameter FieldError { get; private set; }

    /// <summary>
    /// Gets the parameter error parameter. Can be null.
    /// </summary>
    /// <value>The parameter error.</value>
    public ParameterErrorParameter ParameterError { get; private set; }

    /// <summary>
    /// Gets the error description.
    /// </summary>
    /// <value>The error description.</value>
    public string ErrorDescription { get; private set; }

    /// <summary>
    /// Fields must be read in this order: status code, then a length-prefixed description, then
    /// optional error sub-parameters.
    /// </summary>
    public LlrpStatusParameter(LlrpListBool parameterValue)
    {
        StatusCode = parameterValue.ToObject<StatusCodeEnum>(ref Cursor);
        var lengthOfErrorMessage = parameterValue.ToObject<ushort>(ref Cursor);
        // A zero length leaves ErrorDescription null and reads no string bytes.
        if (lengthOfErrorMessage > 0)
        {
            ErrorDescription = parameterValue.ToObject<string>(ref Cursor, lengthOfErrorMessage);
        }

        var parameters = ParseLlrpParameters(parameterValue, ref Cursor);
        // Only the first field error and the first parameter error are kept; either is null when
        // absent.
        FieldError = (FieldErrorParameter)parameters!.FirstOrDefault(p => p is FieldErrorParameter);
        ParameterError = (ParameterErrorParameter)parameters!.FirstOrDefault(p => p is ParameterErrorParameter);
    }
}
