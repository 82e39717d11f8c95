/*
 * Byte Zebra antenna stop triggers: 0 is dwell time and 1 is the inventory cycle count.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums.Custom.Zebra;

public enum ZebraAntennaStopTriggerEnum : byte
{
    DwellTime,
    NumberInventoryCyles
}
