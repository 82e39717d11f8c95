/*
 * Byte target where 0 is Sl and session Sn is n + 1; for example, S2 is 3.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum TargetEnum : byte
{
    Sl,
    InventoriedStateForSessionS0,
    InventoriedStateForSessionS1,
    InventoriedStateForSessionS2,
    InventoriedStateForSessionS3
}
