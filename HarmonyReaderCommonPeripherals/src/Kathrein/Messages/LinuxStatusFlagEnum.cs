/*
 * Int flag values for Kathrein Linux status, with explicit non-sequential codes.
 */
namespace HarmonyReaderCommon.Peripherals.Kathrein.Messages;

public enum LinuxStatusFlagEnum : int
{
    KernelInformation = 0x0027,
    GetNetworkInformation = 0x0002,
    SetNetworkInformation = 0x0003
}
