/*
 * Byte memory bank codes 1 to 3; 0 has no member.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

public enum InventoryPlusReadMemoryBankEnum : byte
{
    Epc = 0x01,
    Tid = 0x02,
    UserMemory = 0x03
}
