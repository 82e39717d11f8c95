/*
 * Bit flags choosing which read setup fields apply, one bit per field from bit 0 to bit 13.
 */
using System;

namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

[Flags]
public enum SetupFlagsEnum : int
{
    LinkFrequency = 0x00000001,
    RxDecoding = 0x00000002,
    TxLevel = 0x00000004,
    TxModulation = 0x00000008,
    Region = 0x00000010,
    InventoryQ = 0x00000020,
    InventorySession = 0x00000040,
    InventoryRounds = 0x00000080,
    AntennaMask = 0x00000100,
    SingleScanTimeout = 0x00000200,
    InventoryTimeout = 0x00000400,
    SelectedAntenna = 0x00000800,
    OperationFlags = 0x00001000,
    InventoryTarget = 0x00002000,
    /// <summary>
    /// All sets the low 28 bits, so it covers every named field plus bits 14 to 27, which have no
    /// member.
    /// </summary>
    All = 0x0FFFFFFF
}
