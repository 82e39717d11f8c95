/*
 * Connection kinds for peripherals, numbered 0 to 5 in declaration order.
 */
namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models;

public enum PeripheralConnectionTypeEnum
{
    Embedded,
    Usb,
    Bluetooth,
    AppleExternalAccessory,
    Ethernet,
    Rfid,
}
