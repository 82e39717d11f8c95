/*
 * Byte selector: 0 for the EPC plus related data, 1 for the related data alone.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

public enum InventoryPlusReadTypeEnum : byte
{
    EpcPlusRelatedData = 0x00,
    OnlyRelatedData = 0x01
}
