/*
 * LLRP report triggers 0 to 6. The odd values also end at an AiSpec or RfSurveySpec, and the
 * nonzero even values at an RoSpec.
 */
namespace HarmonyReaderCommon.Peripherals.GenericLlrp.Enums;

public enum RoReportTriggerEnum : byte
{
    None,
    /// <summary>
    /// The pairs count tag report data parameters (1, 2), seconds (3, 4) and milliseconds (5, 6).
    /// </summary>
    UponNTagReportDataParametersOrEndOfAiSpecOrEndOfRfSurveySpec, 
    UponNTagReportDataParametersOrEndOfRoSpec, 
    UponNSecondsOrEndOfAiSpecOrEndOfRfSurveySpec, 
    UponNSecondsOrEndOfRoSpec, 
    UponNMillisecondsOrEndOfAiSpecOrEndOfRfSurveySpec, 
    UponNMillisecondsOrEndOfRoSpec
}
