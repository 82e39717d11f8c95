/*
 * Four configuration save/restore modes, pinned to values zero through three.
 */
namespace HarmonyApp.Peripherals.ZebraHandheld.Commands;

public enum ChangeConfigMode
{
    SaveConfig = 0,
    SaveCustomDefaults = 1,
    RestoreCustomDefaults = 2,
    RestoreFactoryDefaults = 3
}
