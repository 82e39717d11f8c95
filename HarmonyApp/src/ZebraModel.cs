/*
 * Zero is Tc20, so an unset ZebraModel reads as Tc20.
 */
namespace HarmonyApp;

public enum ZebraModel
{
    Tc20 = 0,
    Mc33 = 1,
    Other = 2
}
