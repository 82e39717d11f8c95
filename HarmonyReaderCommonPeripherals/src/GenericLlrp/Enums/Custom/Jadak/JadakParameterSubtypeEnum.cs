/*
 * Uint Jadak custom parameter subtype with a single member, CustomProtocolId at 175.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Jadak;

public enum JadakParameterSubtypeEnum : uint
{
    CustomProtocolId = 175
}
