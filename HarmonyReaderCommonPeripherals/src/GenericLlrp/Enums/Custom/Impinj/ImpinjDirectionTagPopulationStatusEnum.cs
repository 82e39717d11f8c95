/*
 * Byte tag population status: 0 is Ok, followed by user overflow and system overflow.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Impinj;

public enum ImpinjDirectionTagPopulationStatusEnum : byte
{
    Ok,
    UserOverflow,
    SystemOverflow
}
