/*
 * Ushort fixed frequency modes: 0 is disabled, 1 lets the reader pick any allowed channel, and 2
 * picks from a supplied index list.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjFixedFrequencyModeEnum : ushort
{
    Disabled,
    ReaderWillChooseTheChannelFromThoseAllowed,
    ReaderWillChooseTheChannelFromTheChannelIndicesProvidedInTheChannelList
}
