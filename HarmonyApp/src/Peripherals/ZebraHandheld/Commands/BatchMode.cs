/*
 * Batch modes with fixed numeric values, so casts stay stable.
 */
namespace HarmonyApp.Peripherals.ZebraHandheld.Commands;

public enum BatchMode
{
    Disable = 0,
    Auto = 1,
    Enable = 2
}
