/*
 * Bit flags choosing which extra fields a Kathrein result carries; any combination can be set.
 */
using System;

namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages;

[Flags]
public enum ExtendedResultMaskEnum
{
    MaskAntenna = 0x1,
    MaskRssi = 0x2,
    MaskTimestamp = 0x4,
    MaskProtocolControlWords = 0x8,
    MaskFrequencyAndPhase = 0x10,
    MaskRssiDbm = 0x20,
    /// <summary>
    /// MaskAll joins all six bits: 1 + 2 + 4 + 8 + 16 + 32 = 0x3F.
    /// </summary>
    MaskAll = MaskAntenna | MaskRssi | MaskTimestamp | MaskProtocolControlWords | MaskFrequencyAndPhase | MaskRssiDbm
}
