/*
 * Byte spectral mask indicator values 0 to 3, with Unknown at 0.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum SpectralMaskIndicatorEnum : byte
{
    Unknown,
    SiMeetsSingleInterrogatorModeMask,
    MiMeetsMultiInterrogatorModeMask,
    DiMeetsDenseInterrogatorModeMask
}
