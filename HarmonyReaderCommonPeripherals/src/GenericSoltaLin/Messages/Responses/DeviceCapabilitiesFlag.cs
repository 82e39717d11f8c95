/*
 * Bit flags reporting what a SoltaLin module supports, tested bit by bit. For example, 0x00000011
 * means FM0 decoding plus a 40 kHz link frequency.
 */
using System;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses;

[Flags]
public enum DeviceCapabilitiesFlag
{
    /// <summary>
    /// Bits 0 to 3 are decoding schemes and bits 4 to 9 are link frequencies.
    /// </summary>
    RxDecodingFm0Supported = 0x00000001,
    RxDecodingMiller2Supported = 0x00000002,
    RxDecodingMiller4Supported = 0x00000004,
    RxDecodingMiller8Supported = 0x00000008,
    LinkFrequency40KHzSupported = 0x00000010,
    LinkFrequency80KHzSupported = 0x00000020,
    LinkFrequency160KHzSupported = 0x00000040,
    LinkFrequency256KHzSupported = 0x00000080,
    LinkFrequency320KHzSupported = 0x00000100,
    LinkFrequency640KHzSupported = 0x00000200,
    /// <summary>
    /// Bits 0x400 and 0x800 are unnamed; the remaining members run from bit 12 to bit 19.
    /// </summary>
    SampoTableReaderWithBeeper = 0x00001000,
    SampoTableReaderWithLightSensor = 0x00002000,
    SampoTableReaderWithTapSensor = 0x00004000,
    CapableOfAntennaTuning = 0x00008000,
    CapableOfChannelScanOperation = 0x00010000,
    SupportsInventoryPlusRead = 0x00020000,
    SupportsPerAntennaPowerSettings = 0x00040000,
    UsesBeamFormingAntennas = 0x00080000
}
