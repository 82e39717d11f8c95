/*
 * Kinds of peripheral operation. Members are numbered from 0 in order, so inserting one renumbers
 * every later member.
 */
namespace HarmonyReaderCommon.Peripherals.PeripheralManagement.Models.PeripheralOperations;

public enum PeripheralOperationType
{
    RfidStartReading,
    RfidStopReading,
    RfidAccess,
    RfidStartReadingWithAutomaticStop,
    BarcodeStartReading,
    SoundPlay,
    GpoChange,
    GpiRetrieval,
    Reboot,
    FirmwareUpdate,
    BatteryCheck,
    NtpCheck,
    ApplySettings,
    BackendConnectionStateChange,
    RotateAntennas,
}
