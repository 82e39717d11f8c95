/*
 * LLRP identification types: MAC address (0) or EPC (1).
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum IdTypeEnum : byte
{
    MacAddress,
    Epc
}
