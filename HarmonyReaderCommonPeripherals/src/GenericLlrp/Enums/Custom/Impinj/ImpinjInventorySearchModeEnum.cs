/*
 * Impinj inventory search modes as ushort, numbered 0 to 6 in declaration order.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

// ReSharper disable CommentTypo

public enum ImpinjInventorySearchModeEnum : ushort
{
    ReaderSelected,
    SingleTargetInventory,
    DualTargetInventory,
    SingleTargetInventoryWithSuppression,
    /// <summary>
    /// This placeholder holds 4, which keeps SingleTargetReset at 5.
    /// </summary>
    ReservedForFutureUse,
    SingleTargetReset,
    DualTargetInventoryWithReset
}
