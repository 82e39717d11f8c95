/*
 * Byte region codes for a SoltaLin module, ranging from 0x00 to 0x0F.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

public enum SoltaLinRegionEnum : byte
{
    Eu = 0x00,
    NorthAmerica = 0x01,
    PeoplesRepublicOfChina = 0x02,
    Malaysia = 0x03,
    Brazil = 0x04,
    Australia = 0x05,
    /// <summary>
    /// NewZealand and Japan250Mw share 0x06, so a region read as 0x06 equals both. 0x08 has no
    /// member.
    /// </summary>
    NewZealand = 0x06,
    Japan250Mw = 0x06,
    Japan500Mw = 0x07,
    Korea = 0x09,
    India = 0x0A,
    Russia = 0x0B,
    Vietnam = 0x0C,
    Singapore = 0x0D,
    Thailand = 0x0E,
    Philippines = 0x0F
}
