/*
 * LLRP status codes as ushort, grouped by hundreds: 0 is success, the 100s carry the M prefix, the
 * 200s P, 300 and 301 A, and 401 R.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum StatusCodeEnum : ushort
{
    MSuccess = 0,
    MParameterError = 100,
    MFieldError = 101,
    MUnexpectedParameter = 102,
    MMissingParameter = 103,
    MDuplicateParameter = 104,
    MOverflowParameter = 105,
    MOverflowField = 106,
    MUnknownParameter = 107,
    MUnknownField = 108,
    MUnsupportedMessage = 109,
    MUnsupportedVersion = 110,
    MUnsupportedParameter = 111,
    MUnexpectedMessage = 112,
    /// <summary>
    /// P codes 200 to 208 are the M codes 100 to 108 plus 100. Past that the pattern breaks:
    /// PUnsupportedParameter is 209, while MUnsupportedParameter is 111.
    /// </summary>
    PParameterError = 200,
    PFieldError = 201,
    PUnexpectedParameter = 202,
    PMissingParameter = 203,
    PDuplicateParameter = 204,
    POverflowParameter = 205,
    POverflowField = 206,
    PUnknownParameter = 207,
    PUnknownField = 208,
    PUnsupportedParameter = 209,
    AInvalid = 300,
    AOutofRange = 301,
    RDeviceError = 401,
}
