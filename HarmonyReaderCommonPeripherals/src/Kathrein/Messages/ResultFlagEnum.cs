/*
 * Kathrein result flags as int, with explicit values listed out of numeric order, from 0 for no
 * error up to 0x80.
 */
namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages;

public enum ResultFlagEnum : int
{
    ResultFlagNoError = 0,
    ResultFlagNoStandard = 5,
    ResultFlagWrongCommandFunctionMode = 14,
    ResultFlagOutOfRange = 4,
    ResultFlagAccessDenied = 17,
    ResultFlagNoLicense = 3,
    ResultFlagNonSpecified = 0x80
}
