/*
 * Byte inventoried state for the microcycle: 0 is A and 1 is B.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjMicrocycleInventoriedStateEnum : byte
{
    InventoriedStateA,
    InventoriedStateB
}
