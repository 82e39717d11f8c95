/*
 * Int inventory target: A is 0, B is 1 and Ab is 2. This type is separate from the LLRP TargetEnum
 * of the same name.
 */
namespace HarmonyReaderCommon.Peripherals.GenericSoltaLin.Models.Enumerations;

public enum TargetEnum : int
{
    A = 0x00,
    B = 0x01,
    Ab = 0x02
}
