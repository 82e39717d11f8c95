/*
 * Byte select target whose value equals the session number, from 0 to 3.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjSelectTargetEnum : byte
{
    InventoriedFlagSession0,
    InventoriedFlagSession1,
    InventoriedFlagSession2,
    InventoriedFlagSession3
}
