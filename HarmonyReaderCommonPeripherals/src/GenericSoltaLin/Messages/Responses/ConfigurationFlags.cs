/*
 * Bit flags describing a SoltaLin module's configuration; several can be set in one value.
 */
using System;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Messages.Responses;

[Flags]
public enum ConfigurationFlags
{
    ModuleIsUsedInAUsbTableReader = 0x00000001,
    ModuleIsUsedInAnEthernetTableReader = 0x00000002,
    ModuleIsUsedInAStixMiniReader = 0x00000004,
    /// <summary>
    /// Bits 0x08 and 0x10 have no member.
    /// </summary>
    ModuleHwIsConfiguredToOperateIn1WMode = 0x00000020,
    ModuleCanControlAreaReadersBeamFormingAntennas = 0x00000040
}
