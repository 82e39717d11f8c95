/*
 * LLRP reader event types as 16-bit values; Connect subscribes to GPI, ROSpec, reader exception
 * and antenna events.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum EventTypeEnum : ushort
{
    UponHoppingToNextChannel,
    GpiEvent,
    RoSpecEvent,
    ReportBufferFillWarning,
    ReaderExceptionEvent,
    RfSurveyEvent,
    AiSpecEvent,
    AiSpecEventWithSingulationDetails,
    AntennaEvent,
    SpecLoopEvent
}
