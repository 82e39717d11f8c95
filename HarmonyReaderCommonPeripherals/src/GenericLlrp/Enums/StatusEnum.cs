/*
 * Ushort connection status values 0 to 4, where only 0 is Success.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum StatusEnum : ushort
{
    Success,
    FailedAReaderInitiatedConnectionAlreadyExists,
    FailedAClientInitiatedConnectionAlreadyExists,
    FailedAnyReasonOtherThanAConnectionAlreadyExists,
    AnotherConnectionAttempted
}
