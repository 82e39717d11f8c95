/*
 * LLRP configuration request selectors as byte, numbered 0 to 11 in declaration order, with All at
 * 0.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum RequestedDataConfigEnum : byte
{
    All,
    Identification,
    AntennaProperties,
    AntennaConfiguration,
    RoReportSpec,
    ReaderEventNotificationSpec,
    AccessReportSpec,
    LlrpConfigurationStateValue,
    KeepaliveSpec,
    GpiPortCurrentState,
    GpoWriteData,
    EventsAndReports
}
