/*
 * Int direction flag: 0 for read and 1 for write.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

public enum ReadWriteEnum : int
{
    Read = 0x00,
    Write = 0x01
}
