/*
 * Int modulation codes in which Unknown and Ask are both 0, so they compare equal.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

public enum TxModulationEnum : int
{
    Unknown = 0x00,
    Ask = 0x00,
    PrAsk = 0x01
}
